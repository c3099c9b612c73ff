/*
 * Lets the user edit a device's identity, firmware version, lock and maintenance flags and network
 * settings in a window that is its own binding source. The constructor copies values from the main
 * view model's current device into notifying properties. When that device has an Ethernet
 * communicator, it also copies the communicator's values. It then selects the first data sheet,
 * which replaces the ID and name with that sheet's defaults. On the button click the edits are
 * written back to the device model and sent as messages in a fixed order, and the device's reply
 * to an info request is shown. The network settings are sent last, before the window closes.
 */
using LandeBex.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LandeBex.Models;

namespace LandeBex.Views
{
    /// <summary>
    /// Interaction logic for LandeBex.Views.DeviceInfosView.xaml
    /// </summary>
    public partial class DeviceInfosView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the current device and the data sheet list, and is read by the constructor, the
        /// SelectedDataSheet setter and the click handler.
        /// </summary>
        MainViewModel mainViewModel;

        DataSheet selectedDataSheet;
        /// <summary>
        /// Picking a sheet overwrites DeviceID and DeviceName with the sheet's defaults, so earlier
        /// edits to those two are lost, and it flags the current device as having a changed type.
        /// The setter expects a non-null sheet and a current device on mainViewModel.
        /// </summary>
        public DataSheet SelectedDataSheet
        {
            get { return selectedDataSheet; }
            set
            {
                selectedDataSheet = value;
                OnPropertyChanged("SelectedDataSheet");

                DeviceID = selectedDataSheet.DefaultDeviceID;
                DeviceName = selectedDataSheet.DeviceType;
                mainViewModel.CurrentDevice.DeviceTypeHasChanged = true;
            }
        }
        /// <summary>
        /// The getter hands out the view model's own collection, so the window's list and the
        /// constructor's first-sheet pick see the same items.
        /// </summary>
        public ObservableCollection<DataSheet> DataSheets
        {
            get
            {
                return mainViewModel.DataSheets;
            }
        }

        int deviceID;
        public int DeviceID
        {
            get
            {
                return deviceID;
            }
            set
            {
                deviceID = value;
                OnPropertyChanged("DeviceID");
            }
        }

        string versionString;
        public string VersionString
        {
            get
            {
                return versionString;
            }
            set
            {
                versionString = value;
                OnPropertyChanged("VersionString");
            }
        }

        string deviceName;
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        int currentPresetNumber;
        public int CurrentPresetNumber
        {
            get
            {
                return currentPresetNumber;
            }
            set
            {
                currentPresetNumber = value;
                OnPropertyChanged("CurrentPresetNumber");
            }
        }

        bool isLocked;
        public bool IsLocked
        {
            get
            {
                return isLocked;
            }
            set
            {
                isLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }
        bool maintenanceMode;
        public bool MaintenanceMode
        {
            get
            {
                return maintenanceMode;
            }
            set
            {
                maintenanceMode = value;
                OnPropertyChanged("MaintenanceMode");
            }
        }

        /// <summary>
        /// This is the default shown until an Ethernet communicator supplies its own value in the
        /// constructor; the same holds for the DHCP flag and the address arrays below.
        /// </summary>
        byte[] mACAddressByteArray = { 0x70, 0xB3, 0xD5, 0x1F, 0x00, 0x00 };
        public byte[] MACAddressByteArray
        {
            get
            {
                return mACAddressByteArray;
            }
            set
            {
                mACAddressByteArray = value;
                OnPropertyChanged("MACAddressByteArray");
            }
        }

        bool dHCPMode = true;
        public bool DHCPMode
        {
            get
            {
                return dHCPMode;
            }
            set
            {
                dHCPMode = value;
                OnPropertyChanged("DHCPMode");
            }
        }

        byte[] iPAddressByteArray = { 192, 168, 2, 2 };
        public byte[] IPAddressByteArray
        {
            get
            {
                return iPAddressByteArray;
            }
            set
            {
                iPAddressByteArray = value;
                OnPropertyChanged("IPAddressByteArray");
            }
        }
        byte[] gatewayAddressByteArray = { 192, 168, 2, 1 };
        public byte[] GatewayAddressByteArray
        {
            get
            {
                return gatewayAddressByteArray;
            }
            set
            {
                gatewayAddressByteArray = value;
                OnPropertyChanged("GatewayAddressByteArray");
            }
        }
        byte[] subnetMaskByteArray = { 255, 255, 255, 0 };
        public byte[] SubnetMaskByteArray
        {
            get
            {
                return subnetMaskByteArray;
            }
            set
            {
                subnetMaskByteArray = value;
                OnPropertyChanged("SubnetMaskByteArray");
            }
        }
        /// <summary>
        /// This stays four zero bytes unless an Ethernet communicator supplies a DNS value.
        /// </summary>
        byte[] dnsByteArray = new byte[4];
        public byte[] DNSByteArray
        {
            get
            {
                return dnsByteArray;
            }
            set
            {
                dnsByteArray = value;
                OnPropertyChanged("DNSByteArray");
            }
        }

        /// <summary>
        /// Chooses in Button_Click between sending the full network configuration and sending only
        /// the MAC address. It is never read from the device, so it starts false each time the
        /// window opens.
        /// </summary>
        bool sendFullNetworkConfig;
        public bool SendFullNetworkConfig
        {
            get
            {
                return sendFullNetworkConfig;
            }
            set
            {
                sendFullNetworkConfig = value;
                OnPropertyChanged("SendFullNetworkConfig");
            }
        }
        /// <summary>
        /// A null view model is stored as given; the window then shows only its field defaults.
        /// </summary>
        public DeviceInfosView(MainViewModel mainViewModel)
        {
            InitializeComponent();

            // Binding paths resolve against this window's own properties, and each setter's
            // OnPropertyChanged call keeps the bound controls current.
            DataContext = this;

            this.mainViewModel = mainViewModel;

            // With no view model the window skips preset, device and data sheet loading entirely.
            if (mainViewModel == null)
                return;

            CurrentPresetNumber = 1;

            // An exception here is shown in a message box and construction continues. Properties
            // assigned before the throw keep the device's values, and the rest keep their
            // defaults.
            try
            {
                Device d = mainViewModel.CurrentDevice;

                VersionString = d.FirmwareVersion.ToString();
                IsLocked = d.IsLocked;
                MaintenanceMode = d.MaintenanceMode;


                // Network values are loaded only for Ethernet communicators; with any other
                // communicator the field defaults remain.
                if (d.Communicator is EthernetCommunicator)
                {
                    DHCPMode = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).DHCPMode;
                    MACAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).MACAddressByteArray;
                    IPAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).IPAddressByteArray;
                    GatewayAddressByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).GatewayAddressByteArray;
                    SubnetMaskByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).SubnetMaskByteArray;
                    DNSByteArray = (mainViewModel.CurrentDevice.Communicator as EthernetCommunicator).DNSByteArray;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // This runs after the device values are loaded, so the first sheet's default ID and
            // device type replace what the device reported for those two fields. With an empty
            // list nothing is selected.
            if (DataSheets.Count > 0)
                SelectedDataSheet = DataSheets[0];

        }

        /// <summary>
        /// Sends the edited values in order: the LED-timer message, the device-info change, an info
        /// request whose reply is shown, then the network settings. It finally clears IsBusy and
        /// closes the window. The early returns leave IsBusy and the window as they were.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mainViewModel.CurrentDevice == null || mainViewModel.CurrentDevice.Communicator == null)
            {
                MessageBox.Show(Properties.Resources.NoDeviceSelectedOrDeviceNotOnlineRespectively + ".", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // With no data sheets loaded no sheet is selected, and nothing is sent.
            if (selectedDataSheet == null)
            {
                MessageBox.Show(Properties.Resources.ErrorLoadingDatasheets, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string answer;

            LandeBex.Models.Message controlLEDDisableMessage = new LandeBex.Models.Message(LandeBex.Models.Message.MessageType.controlLEDTimer, new object[] { false }, new object[] { });
            mainViewModel.CurrentDevice.sendMessage(controlLEDDisableMessage);
            // Built from the fields before the model is touched. The argument order is what
            // changeDeviceInfos expects.
            LandeBex.Models.Message setDevMsg = new LandeBex.Models.Message(LandeBex.Models.Message.MessageType.changeDeviceInfos, new object[0] { }, new object[] { selectedDataSheet.DeviceType, deviceID, versionString, currentPresetNumber, isLocked, maintenanceMode, deviceName});

            // The model properties are assigned while SendMessagesActivated is false, and it is
            // set back to true before setDevMsg is sent.
            mainViewModel.CurrentDevice.SendMessagesActivated = false;
            mainViewModel.CurrentDevice.Name = DeviceName;
            mainViewModel.CurrentDevice.DataSheet = selectedDataSheet;
            mainViewModel.CurrentDevice.ID = deviceID;
            // When the text does not parse, for example "abc", TryParse sets version to null, and
            // that null is stored as the firmware version.
            Version.TryParse(versionString, out Version version);
            mainViewModel.CurrentDevice.FirmwareVersion = version;
            mainViewModel.CurrentDevice.IsLocked = isLocked;
            mainViewModel.CurrentDevice.MaintenanceMode = maintenanceMode;
            mainViewModel.CurrentDevice.SendMessagesActivated = true;

            mainViewModel.CurrentDevice.sendMessage(setDevMsg);

            // The reply is read synchronously with Receive and shown before the network settings
            // go out. If Communicator has become null, answer is null and the box shows only the
            // label.
            Message msg10 = new Message(Message.MessageType.requestDeviceInfos, new object[] { }, new object[] { });
            mainViewModel.CurrentDevice.sendMessage(msg10, false);
            answer = mainViewModel.CurrentDevice.Communicator?.Receive();

            MessageBox.Show(Properties.Resources.AnswerFromDevice + ":\n" + answer, "");

            LandeBex.Models.Message setNetSettingsMessage;
            // Full mode sends the DHCP flag in the first argument array, plus the MAC, IP,
            // gateway, subnet and DNS arrays. Otherwise only the MAC array is sent.
            if (sendFullNetworkConfig)
            {
                setNetSettingsMessage = new LandeBex.Models.Message(LandeBex.Models.Message.MessageType.changeFullNetworkSettings, new object[] { DHCPMode }, new object[] { MACAddressByteArray, IPAddressByteArray, GatewayAddressByteArray, SubnetMaskByteArray, DNSByteArray });
            }
            else
            {
                setNetSettingsMessage = new LandeBex.Models.Message(LandeBex.Models.Message.MessageType.changeMACSettings, new object[] { }, new object[] { MACAddressByteArray });
            }


            // The communicator's own settings are updated after the message is built and before it
            // is sent. SendMessagesActivated is again off during the assignments.
            if (mainViewModel.CurrentDevice.Communicator is EthernetCommunicator)
            {
                mainViewModel.CurrentDevice.SendMessagesActivated = false;
                EthernetCommunicator comm = mainViewModel.CurrentDevice.Communicator as EthernetCommunicator;
                comm.DHCPMode = DHCPMode;
                comm.MACAddressByteArray = MACAddressByteArray;
                comm.IPAddressByteArray = IPAddressByteArray;
                comm.GatewayAddressByteArray = GatewayAddressByteArray;
                comm.SubnetMaskByteArray = SubnetMaskByteArray;
                comm.DNSByteArray = DNSByteArray;
                mainViewModel.CurrentDevice.SendMessagesActivated = true;
            }

            mainViewModel.CurrentDevice.sendMessage(setNetSettingsMessage, false);

            mainViewModel.CurrentDevice.IsBusy = false;

            Close();
        }
        /// <summary>
        /// The field: target applies the attribute to the event's backing delegate field, so
        /// subscribers are left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber. Every setter calls it
        /// with its own property name, even when the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
