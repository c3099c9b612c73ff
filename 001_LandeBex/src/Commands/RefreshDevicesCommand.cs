using System;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Input;
using LandeBex.Models;
using LandeBex.Utils;
using LandeBex.ViewModels;
using LandeBex.Views;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LandeBex.Commands
{
    /// <summary>
    /// Commands implementing the ICommand interface.
    /// </summary>
    public class RefreshDevicesCommand : ICommand
    {
        /// <summary>
        /// The mainViewModel which is needed to update the UI.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Serial ports opened while probing for unknown devices; kept so a later refresh with
        /// disconnect can detach the handler and close them.
        /// </summary>
        private SynchronizedCollection<SerialPort> serialPorts =
            new SynchronizedCollection<SerialPort>();

        /// <summary>
        /// Addresses (without ":23") of devices already registered over Ethernet; a full scan skips
        /// these so a connected device is not probed twice.
        /// </summary>
        private SynchronizedCollection<string> ethernetSockets =
            new SynchronizedCollection<string>();

        /// <summary>
        /// Port names whose handshake failed to parse; serialPing skips them until a refresh with
        /// sendDisconnectMessage clears the list.
        /// </summary>
        private SynchronizedCollection<string> blockedSerialPorts =
            new SynchronizedCollection<string>();

        /// <summary>
        /// Addresses that failed to connect or gave an unparseable handshake; the subnet scan skips
        /// them until cleared.
        /// </summary>
        private SynchronizedCollection<string> blockedEthernetSockets =
            new SynchronizedCollection<string>();

        /// <summary>
        /// Constructor of refresh devices command.
        /// </summary>
        /// <param name="mainViewModel"></param>
        public RefreshDevicesCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Command always can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// To update UI when RequerySuggested event was raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the command of refresh devices.
        /// </summary>
        /// <param name="parameter"></param>
        public async void Execute(object[] parameter)
        {
            Device device = null;
            bool sendDisconnectMessage = true;
            bool noEthernetDevicesConnected = false;

            // With two or more entries the layout is [device, sendDisconnectMessage,
            // noEthernetDevicesConnected]; index 2 is read even when Length is exactly 2, and a
            // missing entry throws into the catch below.
            if (parameter != null && parameter.Length > 1)
            {
                device = parameter[0] as Device;
                sendDisconnectMessage = Convert.ToBoolean(parameter[1]);
                noEthernetDevicesConnected = Convert.ToBoolean(parameter[2]);
            }
            else if (parameter != null && parameter.Length == 1)
            {
                // ICommand.Execute always wraps its parameter in a one-element array, so
                // binding-driven calls land here and the device path is never taken.
                sendDisconnectMessage = Convert.ToBoolean(parameter[0]);
            }

            try
            {
                // A given device only re-probes its own transport and returns early, so blocked
                // lists are not cleared and the device view is not refreshed.
                if (device != null)
                {
                    if (device.IsEthernetCommunicator)
                    {
                        await ethernetPing(device);
                    }
                    else
                    {
                        serialPing();
                    }

                    return;
                }

                // Clearing the blocked lists lets every port and address be tried again; for
                // serial this also closes all probe ports and marks serial devices offline first.
                if (sendDisconnectMessage)
                {
                    serialBlockedClear();
                    ethernetBlockedClear();
                }

                // Forgetting connected addresses makes the scan probe registered Ethernet devices
                // again.
                if (noEthernetDevicesConnected)
                {
                    ethernetConnectedClear();
                }

                serialPing();
                await ethernetPing(null);
                // The Ethernet probe tasks finish once each ping is started, not when the
                // handshake ends, so devices found later update the view from Parse.
                mainViewModel.updateDevicesCV();

            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }

        private void serialBlockedClear()
        {
            foreach (var serialPort in serialPorts)
            {
                //Immediately stop reception of DataReceivedHandler
                try
                {
                    // Detaching before Close stops a late DataReceived from parsing on a port
                    // being torn down.
                    serialPort.DataReceived -= DataReceivedHandler;
                    serialPort.Close();
                }
                catch (Exception)
                {
                    // A port that fails to close is still dropped from the list by the Clear
                    // below.
                    continue;
                }
            }
            serialPorts.Clear();
            blockedSerialPorts.Clear();
            foreach (var device in mainViewModel.Setup.Devices)
            {
                if (device.Communicator is SerialCommunicator)
                {
                    device.Status = Enums.StatusType.Offline;
                    try
                    {
                        device.Communicator?.Close();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }

        private void ethernetBlockedClear()
        {
            try
            {
                blockedEthernetSockets.Clear();
            }
            catch (Exception)
            {
                return;
            }        
        }

        private void ethernetConnectedClear()
        {
            try
            {
                ethernetSockets.Clear();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Probes hosts 2 to 255 on the /24 of every local IPv4 address, or only the given device's
        /// address once per local address; one task per candidate.
        /// </summary>
        private Task ethernetPing(Device device)
        {
            List<Task> tasks = new List<Task>();

            List<string> allLocalIPv4 = getAllIPv4()?.Distinct().ToList();
            if (allLocalIPv4 != null)
            {
                foreach (string localIPv4 in allLocalIPv4)
                {
                    if (device != null)
                    {
                        // GetMetaInformation is taken to return "ip:23"; TrimEnd removes trailing
                        // characters from the set ':', '2', '3' if it is the char-array overload,
                        // so an address ending in 2 or 3 could lose digits.
                        string ip = (device.Communicator as EthernetCommunicator)
                            .GetMetaInformation().TrimEnd(":23");
                        Task task = Task.Run(() =>
                        {
                            pingAndHandshake(ip);
                        });
                        tasks.Add(task);
                    }
                    else
                    {
                        //Between 2-255
                        for (int i = 2; i <= 255; i++)
                        {
                            string[] split = localIPv4.Split('.');
                            string ip = $"{split[0]}.{split[1]}.{split[2]}.{i}";

                            if (!blockedEthernetSockets.Contains(ip) &&
                                !ethernetSockets.Contains(ip))
                            {
                                Task task = Task.Run(() =>
                                {
                                    pingAndHandshake(ip);
                                });
                                tasks.Add(task);
                            }
                        }
                    }
                }
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Fire-and-forget: this returns as soon as the inner task starts, so callers awaiting it
        /// do not wait for ping or handshake.
        /// </summary>
        private void pingAndHandshake(string ip)
        {
            System.Net.NetworkInformation.Ping pingSender =
                new System.Net.NetworkInformation.Ping();
            Task.Run(async () =>
            {
                // A 500 ms ping timeout keeps a 254-host sweep short; hosts that don't answer ICMP
                // are never tried over TCP and are not blocked.
                System.Net.NetworkInformation.PingReply reply =
                    await pingSender.SendPingAsync(ip, 500);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    //IP-Adress of Device
                    string[] split = ip.Split('.');
                    byte[] bytes = new byte[]{
                            Convert.ToByte(split[0]),
                            Convert.ToByte(split[1]),
                            Convert.ToByte(split[2]),
                            Convert.ToByte(split[3])
                        };
                    System.Net.IPAddress ipAddress = new System.Net.IPAddress(bytes);
                    System.Net.IPEndPoint remoteEndPoint =
                        new System.Net.IPEndPoint(ipAddress, EthernetCommunicator.Port);

                    var client = new System.Net.Sockets.Socket(
                            ipAddress.AddressFamily,
                            System.Net.Sockets.SocketType.Stream,
                            System.Net.Sockets.ProtocolType.Tcp);

                    byte[] data = new byte[client.ReceiveBufferSize];

                    try
                    {
                        await client.ConnectAsync(remoteEndPoint);
                        // Handshake request; a device answers with a message of number 2 which
                        // Parse registers.
                        var msg = System.Text.Encoding.ASCII.GetBytes("1(1)1;+#\r\n");
                        client.Send(msg);

                        // A single blocking Receive is assumed to hold the whole reply; a split
                        // reply fails parsing and blocks the address.
                        int bytesReceived = client.Receive(data);
                        string received = System.Text.Encoding.ASCII.GetString(
                            data.Take(bytesReceived).ToArray());

                        received = received.TrimEnd("+#\r\n");
                        Parse(client, received);
                    }
                    catch (Exception)
                    {
                        // Any connect, send or receive failure blocks the address until the next
                        // refresh with sendDisconnectMessage.
                        blockedEthernetSockets.Add(ipAddress.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Returns null on any failure, which makes the Ethernet scan probe nothing. Every
        /// interface that is Up adds the host's full IPv4 list, so duplicates occur; the caller
        /// applies Distinct.
        /// </summary>
        static List<string> getAllIPv4()
        {
            List<string> allIPv4 = new List<string>();
            try
            {
                var allNetworks = System.Net.NetworkInformation.
                    NetworkInterface.GetAllNetworkInterfaces();
                foreach (var network in allNetworks)
                {
                    //Machine has network connection
                    if (network.OperationalStatus ==
                        System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        //Retrieve ipv4 address
                        System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(string.Empty);
                        var address = Array.FindAll(host.AddressList,
                                                a => a.AddressFamily ==
                                                System.Net.Sockets.AddressFamily.InterNetwork);
                        foreach (var entry in address)
                        {
                            var localIPv4 = entry.ToString();
                            Console.WriteLine($"NetworkInterface: {network.Description}, " +
                                $"IP: {localIPv4}");
                            allIPv4.Add(localIPv4);
                        }
                    }
                }
                return allIPv4;
            }
            catch (Exception)
            {
                Console.WriteLine("Failed");
                return null;
            }
        }

        public void serialPing()
        {
            // Blocked ports are removed from this refresh only; the blocked list itself is kept.
            List<string> portNames = SerialPort.GetPortNames().ToList();
            foreach (string blockedSerialPort in blockedSerialPorts)
            {
                portNames.Remove(blockedSerialPort);
            }
            foreach (var portName in portNames)
            {
                // Known devices are matched by port name; for them only a closed port is handled
                // and no handshake is sent again.
                var device = mainViewModel.Setup.Devices
                    .FirstOrDefault(
                    dev => dev.Communicator is SerialCommunicator &&
                    (dev.Communicator as SerialCommunicator).SerialPort?.PortName == portName);
                //Known Device
                if (device != null)
                {
                    //Port still closed
                    if (!(device.Communicator as SerialCommunicator).SerialPort.IsOpen)
                    {
                        if (!device.IsEthernetCommunicator)
                        {
                            try
                            {
                                device.Communicator?.Close();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        device.Status = Enums.StatusType.Offline;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            device.SyncView?.Close();
                        });
                    }
                    continue;
                }

                //Unknown Device
                SerialPort sp = new SerialPort(portName);
                serialPorts.Add(sp);
                // 115200 baud, 8N1, no flow control, with RTS and DTR raised.
                sp.BaudRate = 115200;
                sp.Parity = Parity.None;
                sp.StopBits = StopBits.One;
                sp.DataBits = 8;
                sp.Handshake = Handshake.None;
                sp.RtsEnable = true;
                sp.DtrEnable = true;

                //Ignore Null-Byte
                sp.DiscardNull = true;
                // Five-second timeouts keep a silent port from hanging the refresh.
                sp.ReadTimeout = 5000;
                sp.WriteTimeout = 5000;
                sp.DataReceived += DataReceivedHandler;

                try
                {
                    // A port that is busy or missing is skipped without being blocked, so it is
                    // tried on every refresh.
                    sp.Open();
                }
                catch (Exception)
                {
                    continue;
                }

                try
                {
                    //Ping all available Com-Ports
                    sp.Write("1(1)1+#\r\n");
                }
                catch (Exception e)
                {
                    //Don't show communication errors in the event of a firmware update.
                    if (mainViewModel.CurrentDevice != null &&
                        mainViewModel.CurrentDevice.FirmwareUpdateNotFinished == false)
                    {
                        Message msg = new Message(Message.MessageType.error,
                            $"Fehlerhafte Nachricht empfangen:\n" +
                            $"\"{e.Message}\".");
                        msg.Status = Message.MessageStatus.error;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            mainViewModel.CurrentDevice.Messages.Add(msg);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a SerialPort worker thread. ReadExisting returns whatever has arrived, so a
        /// reply split across events fails parsing and blocks the port.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            string receivedMsg = sp.ReadExisting();

            //Device connected -> sent ping-back
            if (receivedMsg.EndsWith("+#\r\n"))
            {
                receivedMsg = receivedMsg.TrimEnd("+#\r\n");
            }

            // A handshake reply starts with "2()"; if it follows earlier output, the text from the
            // last "+#\r\n" before it is kept, e.g. "x+#\r\n2()A;5;1.2" becomes "2()A;5;1.2".
            if (!receivedMsg.StartsWith("2()"))
            {
                int index = receivedMsg.IndexOf("+#\r\n2()");
                if (index < 0)
                {
                    // Input with no handshake is discarded so leftover bytes don't get prepended
                    // to the next read.
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    return;
                }
                receivedMsg = receivedMsg.Substring(index).TrimStart("+#\r\n");
            }
            Parse(sender, receivedMsg);
        }

        /// <summary>
        /// Message format is "number(args)values" with ';'-separated lists, e.g.
        /// "2()Type;17;1.0.0;x;0;1;Name". Any parse error blocks and closes the sender.
        /// </summary>
        private void Parse(object sender, string msg)
        {
            try
            {
                var parts = msg.Split('(', ')');
                var number = Convert.ToInt32(parts[0]);
                var argsString = parts[1];
                var valuesString = parts[2];
                string[] args = argsString.Split(';');
                string[] values = valuesString.Split(';');

                //Install handshake messages
                if (number == 2)
                {
                    //Handles all the connected devices
                    string deviceType = values[0];
                    // values[3] is not read; values 4 and 5 are 0/1 flags and values 6 is an
                    // optional name that defaults to the device type.
                    int id = Convert.ToInt32(values[1]);
                    // An unparseable version leaves version null.
                    Version.TryParse(values[2], out Version version);

                    bool isLocked;
                    bool maintenanceMode;
                    string name;
                    if (values.Length > 4)
                    {
                        isLocked = Convert.ToBoolean(Convert.ToInt32(values[4]));
                        maintenanceMode = Convert.ToBoolean(Convert.ToInt32(values[5]));
                        name = values.Length > 6 ? values[6] : deviceType;
                    }
                    else
                    {
                        isLocked = false;
                        maintenanceMode = false;
                        name = deviceType;
                    }

                    Device device = null;
                    // Registration runs later on the UI thread, so exceptions inside it don't
                    // reach this method's catch and the sender is not blocked for them.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        device = mainViewModel.Setup.Devices.FirstOrDefault(dev => dev.ID == id);
                        var dataSheetAvailable = mainViewModel.DataSheets
                            .Any(ds => ds.DeviceType == deviceType);
                        bool deviceExisted = device != null;
                        // A new or type-changed device is recreated from the data sheet for its
                        // type, falling back to MultiDevice when no sheet matches.
                        if (device == null ||
                            device.DeviceTypeHasChanged == true)
                        {
                            var neededDataSheet = mainViewModel.DataSheets
                            .FirstOrDefault(ds => ds.DeviceType == deviceType);
                            if (neededDataSheet != null)
                            {
                                if (device != null)
                                {
                                    mainViewModel.Setup.Devices.Remove(device);
                                }
                                if (neededDataSheet is MultiDataSheet)
                                {
                                    device = new MultiDevice(
                                        deviceType,
                                        mainViewModel);
                                }
                                else if (neededDataSheet is BeamDataSheet)
                                {
                                    device = new BeamDevice(
                                        deviceType,
                                        mainViewModel);
                                }
                            }
                            else
                            {
                                device = new MultiDevice(
                                    deviceType,
                                    mainViewModel);
                            }

                            device.FirmwareVersion = version;
                            device.ID = id;
                            // Sending is switched off while Name is set so the assignment is not
                            // sent back to the device.
                            device.SendMessagesActivated = false;
                            device.Name = name;
                            device.SendMessagesActivated = true;

                            // Already on the dispatcher thread here, so Invoke runs inline.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                mainViewModel.Setup.Devices.Add(device);
                            });
                        }

                        device.IsLocked = isLocked;
                        device.MaintenanceMode = maintenanceMode;
                        device.IsBusy = true;

                        // The probe port is handed to the communicator; its handshake handler is
                        // removed so later data goes only to the communicator.
                        if (sender is SerialPort)
                        {
                            (sender as SerialPort).DataReceived -= DataReceivedHandler;
                            device.Communicator =
                                new SerialCommunicator(device, sender as SerialPort);
                        }
                        else
                        {
                            device.Communicator = 
                                new EthernetCommunicator(device, sender as System.Net.Sockets.Socket);
                            // Recorded without the port so the subnet scan skips this address.
                            string ip = (sender as System.Net.Sockets.Socket)
                                .RemoteEndPoint.ToString()
                                .TrimEnd(":23");
                            ethernetSockets.Add(ip);
                        }

                        //Set Status to online
                        device.Status = Enums.StatusType.Online;

                        //select current device
                        mainViewModel.CurrentDevice = device;
                        mainViewModel.updateDevicesCV();

                        // A device type with no data sheet opens the device info window instead of
                        // update or sync checks.
                        if (!dataSheetAvailable)
                        {
                            if (device != null)
                            {
                                DeviceInfosView deviceInfosView =
                                    new DeviceInfosView(mainViewModel);
                                deviceInfosView.Show();
                                deviceInfosView.Activate();
                            }
                        }
                        if (dataSheetAvailable)
                        {
                            // An unfinished firmware update resumes at once, with the version set
                            // to MessageHelper.FirmwareVersionWithoutACK.
                            if (device.FirmwareUpdateNotFinished == true)
                            {
                                device.FirmwareVersion =
                                    MessageHelper.FirmwareVersionWithoutACK;
                                mainViewModel.ProceedTotalFirmwareUpdateCommand
                                    .Execute(device);
                            }
                            else
                            {
                                //Check firmware-version of connected device
                                Version deviceFW = device.FirmwareVersion;
                                Version latestFW =
                                    (Version)device.DataSheet.LatestFirmwareVersion;
                                if (deviceFW < latestFW)
                                {
                                    // A device reporting MessageHelper.InitialFirmwareVersion is
                                    // updated without the notice.
                                    if (deviceFW !=
                                        MessageHelper.InitialFirmwareVersion)
                                    {
                                        MessageBox.Show(
                                        Properties.Resources.NewFirmwareAvailable, "",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    mainViewModel.TotalFirmwareUpdateCommand
                                        .Execute(device);
                                }
                                else
                                {
                                    if (deviceExisted)
                                    {
                                        if (device.FirmwareUpdateSuccessful == true)
                                        {
                                            // Read once: later reconnects offer the sync again.
                                            device.FirmwareUpdateSuccessful = false;
                                            device.ConnectionStatus =
                                                Enums.ConnectionStatus.online_saved;
                                            //Request network-settings from ethernet device
                                            if (device is BeamDevice &&
                                                device.Communicator
                                                    is EthernetCommunicator)
                                            {
                                                EthernetCommunicator ec =
                                                device.Communicator as
                                                EthernetCommunicator;
                                                var newMessage = new Message(
                                                Message.MessageType.requestNetworkSettings);
                                                device.sendMessage(
                                                    newMessage, waitForAnswer: false);
                                                // This runs on the UI thread and waits for the
                                                // reply; a null reply throws here and is not caught
                                                // by Parse.
                                                string receivedMsg =
                                                    device.Communicator?.Receive();
                                                parts =
                                                    receivedMsg.Split('(', ')');
                                                number = Convert.ToInt32(parts[0]);
                                                argsString = parts[1];
                                                valuesString = parts[2];
                                                args = argsString.Split(';');
                                                values = valuesString.Split(';');

                                                // Reply layout: args[0] is a 0/1 DHCP flag; values
                                                // hold MAC, IP, gateway, subnet mask and DNS in that
                                                // order.
                                                ec.DHCPMode =Convert.ToBoolean(
                                                    Convert.ToInt16(args[0]));
                                                ec.MACAddressByteArray =
                                                    Misc.TypeConvertions
                                                    .StringToByteArrayFastest(values[0]);
                                                ec.IPAddressByteArray =
                                                    Misc.TypeConvertions
                                                    .StringToByteArrayFastest(values[1]);
                                                ec.GatewayAddressByteArray =
                                                    Misc.TypeConvertions
                                                    .StringToByteArrayFastest(values[2]);
                                                ec.SubnetMaskByteArray =
                                                    Misc.TypeConvertions
                                                    .StringToByteArrayFastest(values[3]);
                                                ec.DNSByteArray = Misc.TypeConvertions
                                                    .StringToByteArrayFastest(values[4]);
                                            }
                                        }
                                        else
                                        {
                                            // A known device may have been changed while it was
                                            // away, so the user chooses which side wins.
                                            device.SyncView = new SyncView(device, mainViewModel);
                                            device.SyncView.Show();
                                        }
                                        device.IsBusy = false;
                                        // Known devices get an LED-timer message once they are up
                                        // to date.
                                        Message newMessage2 = new Message(
                                                Message.MessageType.controlLEDTimer, true);
                                        device.sendMessage(newMessage2);
                                    }
                                    else
                                    {
                                        string str = Properties.Resources.NewDeviceWasFound +
                                        " " + device.Name + " Model: " +
                                        device.DataSheet.DeviceType + ", SN: " +
                                        device.ID.ToString() + $" ({device.Communicator?.GetMetaInformation()}) " +
                                        Properties.Resources.SynchronizeDeviceInProgress;

                                        mainViewModel.
                                            snackbarMessage(str);

                                        //Start synchronisation
                                        var synchronizeCommand =
                                            new SynchronizeCommand(device, null);
                                        // Unknown devices with current firmware are synchronised;
                                        // a null view model means no progress bar or success
                                        // message.
                                        synchronizeCommand.Execute(device);
                                    }
                                }
                            }
                        }
                    }));
                }
                else
                {
                    var message = new Message(Message.MessageType.error,
                    $"Fehlerhafte Nachricht empfangen:\n" +
                    $"\"{msg}\".");
                    message.Status = Message.MessageStatus.error;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (mainViewModel.CurrentDevice != null)
                        {
                            mainViewModel.CurrentDevice.Messages.Add(message);
                        }
                    });

                }
            }
            catch (Exception e)
            {
                if (sender is SerialPort)
                {
                    // The failing port stays blocked until a refresh with sendDisconnectMessage.
                    blockedSerialPorts.Add((sender as SerialPort).PortName);
                    (sender as SerialPort).Close();
                }
                if (sender is System.Net.Sockets.Socket)
                {
                    string ip = (sender as System.Net.Sockets.Socket).
                        RemoteEndPoint.ToString().TrimEnd(":23");
                    blockedEthernetSockets.Add(ip);
                    (sender as System.Net.Sockets.Socket).Close();
                }
                Message message;
                if (msg != null)
                {
                    message = new Message(Message.MessageType.error,
                    $"Fehlerhafte Nachricht empfangen:\n" +
                    $"\"{msg}\" => \"{e.Message}\".");
                }
                else
                {
                    message = new Message(Message.MessageType.error,
                    $"Fehlerhafte Nachricht empfangen:\n" +
                    $"\"{e.Message}\".");
                }

                message.Status = Message.MessageStatus.error;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (mainViewModel.CurrentDevice != null)
                    {
                        mainViewModel.CurrentDevice.Messages.Add(message);
                    }
                });
            }
        }

        /// <summary>
        /// Binding calls wrap the parameter, so it is read as sendDisconnectMessage and a null
        /// parameter becomes false.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            Execute(new object[] { parameter });
        }
    }
}
