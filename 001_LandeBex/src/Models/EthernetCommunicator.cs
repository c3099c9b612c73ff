/*
 * Wraps a socket handed in by the caller and exchanges ASCII text messages with a device, each
 * message ending in "+#\r\n". SetReceiveHandler(true) starts a background task that polls the
 * socket, reads whole messages through Receive and passes each to the Device's ParseMessage.
 * SetReceiveHandler(false) cancels that task and waits for it before disposing it. How Receive
 * strips terminators depends on the FirmwareVersion reported by the same Device. The class also
 * holds network settings as properties that raise PropertyChanged.
 */
using LandeBex.Utils;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LandeBex.Models
{
    public class EthernetCommunicator : ICommunicator
    {
        /// <summary>
        /// 23 is the well-known Telnet port number; the shown code opens no connection itself,
        /// since the socket arrives through the constructor.
        /// </summary>
        public const int Port = 23;

        private byte[] bytes_recieved;
        private Device device;
        private System.Net.Sockets.Socket socket;
        private string msg = "";
        private bool receiveHandlerActivated;
        private Task networkReadTask;
        CancellationTokenSource cts_Async;
        /// <summary>
        /// Only stores a flag. Starting and stopping the loop goes through SetReceiveHandler, which
        /// keeps its own state in receiveHandlerActivated.
        /// </summary>
        public bool RecieveHandlerEnabled { get => recieveHandlerEnabled; set => recieveHandlerEnabled = value; }

        private byte[] ipAddressByteArray=new byte[4];
        /// <summary>
        /// This setter, like the others below, stores the array reference as given and raises
        /// PropertyChanged. Writing into an element of the current array raises nothing.
        /// </summary>
        public byte[] IPAddressByteArray
        {
            get => ipAddressByteArray;
            set 
            { 
                ipAddressByteArray = value; 
                OnPropertyChanged("IPAddressByteArray");
            }
        }

        private byte[] gatewayAddressByteArray=new byte[4];
        public byte[] GatewayAddressByteArray
        {
            get => gatewayAddressByteArray;
            set 
            {
                gatewayAddressByteArray = value;
                OnPropertyChanged("GatewayAddressByteArray");
            }
        }

        private byte[] subnetMaskByteArray=new byte[4];
        public byte[] SubnetMaskByteArray
        {
            get => subnetMaskByteArray;
            set 
            { 
                subnetMaskByteArray = value; 
                OnPropertyChanged("SubnetMaskByteArray");
            } 
        }
        /// <summary>
        /// The four-byte address arrays start all zero, but the MAC default holds six preset bytes.
        /// </summary>
        private byte[] mACAddressByteArray= new byte[] {0xF0,179,213,31,0,0 };
        public byte[] MACAddressByteArray
        {
            get => mACAddressByteArray;
            set 
            { 
                mACAddressByteArray = value; 
                OnPropertyChanged("MACAddressByteArray");
            } 
        }

        private bool recieveHandlerEnabled;

        private bool dHCPMode;
        public bool DHCPMode
        {
            get => dHCPMode;
            set 
            { 
                dHCPMode = value; 
                OnPropertyChanged("DHCPMode"); 
            }
        }

        private byte[] dnsByteArray= new byte[4];
        public byte[] DNSByteArray
        {
            get => dnsByteArray;
            set 
            { 
                dnsByteArray = value; 
                OnPropertyChanged("DNSByteArray");

            }
        }

        public EthernetCommunicator(Device device, System.Net.Sockets.Socket socket)
        {
            this.device = device;
            this.socket = socket;
            // Disables Nagle's algorithm, so short command strings go out at once instead of being
            // held back to coalesce.
            socket.NoDelay = true;
            // Applies to blocking Receive and Send. A read that waits longer than 5000 ms throws
            // SocketException, which ends Receive's loop.
            socket.ReceiveTimeout = 5000;
            socket.SendTimeout = 5000;
        }

        public void Close()
        {
            socket?.Disconnect(true);
            socket?.Close();
        }

        public void SetReceiveHandler(bool status)
        {
            if (status)
            {//Start Recieve-Handler
                // The flag is set by the task once it runs, so a second start after that point is
                // ignored.
                if (receiveHandlerActivated)
                {
                    return;
                }

                cts_Async = new CancellationTokenSource();
                var token = cts_Async.Token;
                // The lambda contains no await, so its body runs synchronously inside the task.
                // The task therefore stays incomplete for the whole loop, which the stop branch
                // relies on when it waits for IsCompleted.
                networkReadTask = new Task( async () =>
                {
                    string temp = "";
                    receiveHandlerActivated = true;
                    while (true)
                    {
                        // Cancellation is checked only between messages. A Receive already in
                        // progress runs until its terminator arrives, the connection closes or the
                        // timeout fires, so stopping can take that long.
                        if (token.IsCancellationRequested)
                        {
                            // Exit
                            return;
                        }
                        try
                        {
                            // Receive is entered only once data has arrived. A partial message
                            // then blocks inside Receive until the rest comes in.
                            if (socket.Available > 0)
                            {
                                temp = Receive();
                                device.ParseMessage(temp);
                                Console.WriteLine("ETHRecieveHandler: " + temp);
                            }
                        }
                        catch (Exception e)
                        {
                            // Timeouts, connection resets and parse errors are logged, and the
                            // loop keeps going.
                            Console.WriteLine(e.Message);
                            Console.WriteLine(e.StackTrace);
                        }
                    }
                }, token);
                networkReadTask.Start();
            }
            else
            {//Stop Recieve-Handler

                // Stopping when nothing was ever started does nothing.
                if (cts_Async != null)
                {
                    cts_Async?.Cancel();
                    // Busy-waits until the task has completed in any way: the loop has noticed the
                    // cancellation and returned, or the task was cancelled before it ran. It must
                    // not be disposed while running.
                    while (!networkReadTask.IsCompleted) { }
                    networkReadTask.Dispose();
                    cts_Async?.Dispose();
                    // Clearing the source and the flag lets a later start build a fresh task.
                    cts_Async = null;
                    receiveHandlerActivated = false;
                }
            }
        }


        /// <summary>
        /// Reads until the text ends with the "+#\r\n" terminator, and fails if the device closes
        /// the connection first. For the firmware versions tested below the trailing terminator is
        /// removed; then everything up to and including any earlier terminator is dropped, so only
        /// the last message is returned, for the other versions with its terminator.
        /// </summary>
        public string Receive()
        {
            byte[] bytes_recieved = new byte[socket.ReceiveBufferSize];
            string temp = String.Empty;
            while (!temp.EndsWith("+#\r\n"))
            {
                // A zero-byte read means the peer closed the connection. It is raised as
                // ConnectionReset so the loop cannot spin forever on empty reads.
                int q = socket.Receive(bytes_recieved);
                if (q == 0)
                    throw new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.ConnectionReset);
                // Chunks are concatenated because one message can span several reads, and one read
                // can hold several messages.
                temp = temp + Encoding.ASCII.GetString(bytes_recieved.Take(q).ToArray());
            }
            if (device.FirmwareVersion >= Utils.MessageHelper.FirmwareVersionWithoutTerminationString || device.FirmwareVersion == Utils.MessageHelper.InitialFirmwareVersion)
                temp = temp.TrimEnd("+#\r\n");
            // Example: "A+#\r\nB+#\r\n" becomes "B" when the trailing terminator was trimmed
            // above, and "B+#\r\n" otherwise.
            while (temp.TrimEnd("+#\r\n").Contains("+#\r\n"))
            {
                int ind1 = temp.IndexOf("+#\r\n");
                temp = temp.Substring(ind1).TrimStart("+#\r\n");
            }
            return temp;
        }


        public void Send(string msg)
        {
            // Encoding.ASCII replaces any non-ASCII character with '?' before sending.
            socket.Send(Encoding.ASCII.GetBytes(msg));
        }

        public string GetMetaInformation()
        {
            // Gives the endpoint's text form, such as address:port for an IP endpoint.
            return socket.RemoteEndPoint.ToString();
        }

        /// <summary>
        /// Keeps subscribers out of the object's serialized state.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy means a subscriber removed between the null check and the call cannot
            // cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
