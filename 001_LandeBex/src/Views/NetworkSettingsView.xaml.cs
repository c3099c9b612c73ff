/*
 * Edits the network settings of the current device and pushes them to it. The window is its own
 * binding context and raises PropertyChanged for each field. The fields are filled from the
 * device's EthernetCommunicator or from fixed defaults. On apply, the device's output is switched
 * off, the settings are sent, the device is marked Offline and the thread pauses for 15 seconds. A
 * background task then either opens a new TCP connection to the new static address and rebuilds
 * the communicator, or asks the main view model to refresh its devices when DHCP is on.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.Views {
    /// <summary>
    /// Interaction logic for NetworkSettingsView.xaml
    /// </summary>
    public partial class NetworkSettingsView : Window, INotifyPropertyChanged {
        private MainViewModel mainViewModel;
        private bool adminMode;
        private bool dHCPMode;
        private byte[] mACAddressByteArray;
        private byte[] iPAddressByteArray;
        private byte[] gatewayAddressByteArray;
        private byte[] subnetMaskByteArray;
        private byte[] dnsByteArray;
        private Device currentDevice;

        /// <summary>
        /// isEthernetCommunicator chooses between reading the current settings from the device and
        /// using defaults. AdminMode and CurrentDevice are copied once here and are not kept in
        /// step with the main view model afterwards.
        /// </summary>
        public NetworkSettingsView(MainViewModel mainViewModel, bool isEthernetCommunicator) {
            InitializeComponent();
            DataContext = this;
            this.mainViewModel = mainViewModel;
            adminMode = mainViewModel.AdminMode;
            currentDevice = mainViewModel.CurrentDevice;

            if (isEthernetCommunicator) {
                // The 'as' cast gives null for any other communicator type, so the caller must
                // pass true only when the current device's communicator is an
                // EthernetCommunicator.
                DHCPMode = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).DHCPMode;
                MACAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).MACAddressByteArray;
                IPAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).IPAddressByteArray;
                GatewayAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).GatewayAddressByteArray;
                SubnetMaskByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).SubnetMaskByteArray;
                DNSByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).DNSByteArray;
            } else {
                // Used when the settings cannot be read over Ethernet: DHCP on and fixed default
                // address arrays.
                DHCPMode = true;
                MACAddressByteArray = new byte[] { 0x70, 0xB3, 0xD5, 0x1F, 0x00, 0x00 };
                IPAddressByteArray = new byte[] { 0xC0, 0xA8, 0x02, 0x02 };
                GatewayAddressByteArray = new byte[] { 0xC0, 0xA8, 0x02, 0x01 };
                SubnetMaskByteArray = new byte[] { 0xFF, 0xFF, 0xFF, 0x00 };
                DNSByteArray = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            }
        }

        /// <summary>
        /// Each setter assigns its field and raises PropertyChanged with the property's own name,
        /// which lets the bindings pick up values set in the constructor.
        /// </summary>
        public bool AdminMode {
            get { return adminMode; }
            set { adminMode = value; OnPropertyChanged("AdminMode"); }
        }

        public bool DHCPMode {
            get { return dHCPMode; }
            set { dHCPMode = value; OnPropertyChanged("DHCPMode"); }
        }

        public byte[] MACAddressByteArray {
            get { return mACAddressByteArray; }
            set { mACAddressByteArray = value; OnPropertyChanged("MACAddressByteArray"); }
        }

        public byte[] IPAddressByteArray {
            get { return iPAddressByteArray; }
            set { iPAddressByteArray = value; OnPropertyChanged("IPAddressByteArray"); }
        }

        public byte[] GatewayAddressByteArray {
            get { return gatewayAddressByteArray; }
            set { gatewayAddressByteArray = value; OnPropertyChanged("GatewayAddressByteArray"); }
        }

        public byte[] SubnetMaskByteArray {
            get { return subnetMaskByteArray; }
            set { subnetMaskByteArray = value; OnPropertyChanged("SubnetMaskByteArray"); }
        }

        public byte[] DNSByteArray {
            get { return dnsByteArray; }
            set { dnsByteArray = value; OnPropertyChanged("DNSByteArray"); }
        }

        public Device CurrentDevice {
            get { return currentDevice; }
            set { currentDevice = value; OnPropertyChanged("CurrentDevice"); }
        }

        /// <summary>
        /// Steps run in this order: validate, confirm, disable output, send settings, mark offline,
        /// wait, reconnect. If anything fails before Close is reached, the exception is shown in
        /// the main view model's snackbar and the window stays open.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            try {
                //First check if a valid device is passed, could be null if a not connected beamdevice was selected for the bare wire to config it's network settings
                if (currentDevice == null || currentDevice.Communicator == null) {
                    MessageBox.Show(Properties.Resources.NoDeviceSelectedOrDeviceNotOnlineRespectively + ".",
                        "",
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                //Get user confirmation
                if (MessageBox.Show(Properties.Resources.NetworkConnectionWillBeTerminated,
                                           Properties.Resources.AreYouSure,
                                           MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) {
                    return;
                }

                //Disable TDC-1 Output
                Message message = new Message(
                        Message.MessageType.controlLEDTimer,
                        new object[] { false }
                    );
                // Uses sendMessage's default for the optional argument, unlike the settings
                // message below, which passes false.
                currentDevice.sendMessage(message);

                //Send network settings
                message = new Message(
                        Message.MessageType.changePartialNetworkSettings,
                        new object[] { DHCPMode },
                        new object[] { IPAddressByteArray, GatewayAddressByteArray, SubnetMaskByteArray, DNSByteArray }
                    );
                // The message carries the DHCP flag in its first array and the four address arrays
                // in its second. The MAC address is not sent.
                currentDevice.sendMessage(message, false);

                //Close the network connection
                if (currentDevice.IsEthernetCommunicator == false) {
                    try {
                        currentDevice.Communicator?.Close();
                    } catch (Exception) {
                    }
                }

                // The status is set to Offline before the pause, so the device stays Offline until
                // the task below sets it Online or the refresh replaces it.
                currentDevice.Status = Enums.StatusType.Offline;

                //Delay
                Thread.Sleep(15 * 1000);

                // The task starts only after the 15-second pause on the calling thread. The window
                // closes right after the task is scheduled, so the task reads this window's
                // properties after Close.
                Task.Run(() => {
                    // With a static address the device is reached again at the IP entered here.
                    // With DHCP its new address is unknown, so the device list is refreshed
                    // instead.
                    if (DHCPMode == false) {
                        //create new communicator with new ipaddress

                        //communicator
                        currentDevice.Communicator = null;

                        //create ip endpoint
                        IPAddress ipAddress = new IPAddress(IPAddressByteArray);
                        // The new endpoint pairs the entered address with the fixed
                        // EthernetCommunicator port.
                        IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, EthernetCommunicator.Port);

                        //create and connect socket
                        var socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        // Connect blocks the worker thread until the TCP connection is made or
                        // fails.
                        socket.Connect(remoteEndPoint);

                        //create new ethernet commucator with gathered informations
                        currentDevice.Communicator = new EthernetCommunicator(currentDevice, socket);
                        (currentDevice.Communicator as EthernetCommunicator).DHCPMode = DHCPMode;
                        (currentDevice.Communicator as EthernetCommunicator).MACAddressByteArray = MACAddressByteArray;
                        (currentDevice.Communicator as EthernetCommunicator).IPAddressByteArray = IPAddressByteArray;
                        (currentDevice.Communicator as EthernetCommunicator).GatewayAddressByteArray = GatewayAddressByteArray;
                        (currentDevice.Communicator as EthernetCommunicator).SubnetMaskByteArray = SubnetMaskByteArray;
                        (currentDevice.Communicator as EthernetCommunicator).DNSByteArray = DNSByteArray;

                        // The meta information is read only after all address fields have been
                        // copied onto the new communicator.
                        currentDevice.CommunicatorMeta = (currentDevice.Communicator as EthernetCommunicator).GetMetaInformation();

                        // The device is marked Online before output is switched on again over the
                        // new connection.
                        currentDevice.Status = Enums.StatusType.Online;

                        //Enable TDC-1 Output
                        Message enableMessage = new Message(
                            Message.MessageType.controlLEDTimer,
                            new object[] { true }
                        );
                        currentDevice.sendMessage(enableMessage);
                    } else {
                        //request new ip address
                        mainViewModel.RefreshDevicesCommand.Execute(new object[] { null, true, true });
                    }
                });

                Close();
            }
            catch(Exception exception) {
                // Only exceptions from the synchronous steps reach this handler, not those thrown
                // inside the task.
                mainViewModel.snackbarMessage(exception);
            }
        }

        /// <summary>
        /// Keeps event subscribers out of serialization of the event's backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
