/*
 * Opens a real loopback TCP connection and toggles the EthernetCommunicator receive handler on and
 * off 500 times on a worker task. The test fails if the toggling does not finish within ten
 * seconds, so a hang while switching the handler off shows up as a failed assertion rather than a
 * stuck run.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LandeBex.Models;
using Xunit;

namespace LandeBex.Tests
{
    public class EthernetCommunicatorTests
    {
        /// <summary>
        /// Device.sendMessage switches the receive handler off and on around every message; a read
        /// task cancelled before it ran must not keep the switch-off waiting.
        /// </summary>
        [Fact]
        public void ReceiveHandlerSwitchedOnAndOffManyTimesReturns()
        {
            // Port 0 lets the system pick a free port; LocalEndpoint gives the real one once Start
            // has run.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect((IPEndPoint)listener.LocalEndpoint);
                // The accepted socket only keeps the client connected while the handler is
                // toggled; nothing is sent over it.
                using (var server = listener.AcceptSocket())
                {
                    var communicator = new EthernetCommunicator(null, socket);
                    var toggling = Task.Run(() =>
                    {
                        for (int i = 0; i < 500; i++)
                        {
                            communicator.SetReceiveHandler(true);
                            communicator.SetReceiveHandler(false);
                        }
                    });
                    // Wait with a timeout returns false instead of blocking forever, so a deadlock
                    // fails here, although the task itself keeps running.
                    Assert.True(toggling.Wait(10000), "SetReceiveHandler(false) did not return");
                    communicator.Close();
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
