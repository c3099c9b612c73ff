/*
 * Central view model: it holds the Setup with its device list and current device, the loaded data
 * sheets, one control per input and output of the current preset, the commands, and UI state
 * seeded from Settings.Default. The constructor reads the stored settings, derives the frequency
 * bin count, builds the commands, applies skin and language, and subscribes to serial port changes
 * and to Setup notices. Choosing a device or preset leads through Setup_PropertyChanged or
 * CurrentDevice_PropertyChanged to updateChannelControls, which rebuilds the strips on the UI
 * thread. Errors surface as snackbar messages, optionally with a Details button.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO;
using MaterialDesignThemes.Wpf;
using MaterialDesignThemes.Wpf.Enums;
using LandeBex.Converters;
using LandeBex.Models;
using LandeBex.Misc;
using LandeBex.UserControls;
using LandeBex.Commands;
using LandeBex.Properties;
using System.Management;
using OxyPlot.Series;
using System.Windows.Controls;
using OxyPlot;
using System.Windows.Documents;
using System.Security.AccessControl;
using System.Security.Cryptography;
using LandeBex.Views;
using MathNet.Numerics.Interpolation;
using System.Windows.Threading;

namespace LandeBex.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
       #region Binding Lists  
        /// <summary>
        /// Filled only by updateChannelControls; Clear and Add on a BindingList raise ListChanged,
        /// so bound views update without the property setter running.
        /// </summary>
        private BindingList<OutputControl> outputControls = new BindingList<OutputControl>();
        public BindingList<OutputControl> OutputControls
        {
            get { return outputControls; }
            set { outputControls = value; OnPropertyChanged("OutputControls"); }
        }

        /// <summary>
        /// Input strips, rebuilt together with OutputControls from the current device's inputs.
        /// </summary>
        private BindingList<InputControl> inputControls = new BindingList<InputControl>();
        public BindingList<InputControl> InputControls
        {
            get { return inputControls; }
            set { inputControls = value; OnPropertyChanged("InputControls"); }
        }
        #endregion
        #region Device and Setup
        /// <summary>
        /// Created with the object so the constructor can subscribe to its PropertyChanged and
        /// initializeCommands can hand it to LoadPresetCommand.
        /// </summary>
        private Setup setup = new Setup();

        public Setup Setup
        {
            get { return this.setup; }
            set { this.setup = value; OnPropertyChanged("Setup"); }
        }

        /// <summary>
        /// No backing field: the value lives in setup. Strip rebuilding is driven by Setup's own
        /// "CurrentDevice" notice, caught in Setup_PropertyChanged, not by the notice raised here.
        /// </summary>
        public Device CurrentDevice
        {
            get { return setup.CurrentDevice; }
            set { setup.CurrentDevice = value; OnPropertyChanged("CurrentDevice"); }
        }

        private SignalGenerator signalGenerator;

        public SignalGenerator SignalGenerator
        {
            get { return this.signalGenerator; }
            set { this.signalGenerator = value; OnPropertyChanged("SignalGenerator"); }
        }

        private CurrentPresetConverter currentPresetConverter;

        public CurrentPresetConverter CurrentPresetConverter
        {
            get { return currentPresetConverter; }
            set { currentPresetConverter = value; OnPropertyChanged("CurrentPresetConverter"); }
        }

        /// <summary>
        /// Returns this object, so a binding can pass the whole view model on as a value by path.
        /// </summary>
        public MainViewModel currentMainViewModel { get { return this; } }

        /// <summary>
        /// Filled by loadDataSheets and searched by GetDataSheet.
        /// </summary>
        private ObservableCollection<DataSheet> dataSheets = new ObservableCollection<DataSheet>();
        public ObservableCollection<DataSheet> DataSheets
        {
            get { return dataSheets; }
            set
            {
                dataSheets = value;
                OnPropertyChanged("DataSheets");
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Created in initializeCommands; the private setters raise no change notice, so a binding
        /// that has read a command keeps the instance it first saw.
        /// </summary>
        public DebugCommand DebugCommand { get; private set; }
        public ResetRoutingMatrixCommand ResetRoutingMatrixCommand { get; private set; }
        public LoadDeviceCommand LoadDeviceCommand { get; private set; }
        public SaveDeviceCommand SaveDeviceCommand { get; private set; }
        public UserManualCommand UserManualCommand { get; private set; }
        public ResetPresetCommand ResetPresetCommand { get; private set; }
        public LoadPresetCommand LoadPresetCommand { get; private set; }
        public SavePresetCommand SavePresetCommand { get; private set; }
        public ShowInfoCommand ShowInfoCommand { get; private set; }
        public SkinCommand SkinCommand { get; private set; }
        public RefreshDevicesCommand RefreshDevicesCommand { get; private set; }
        public FirmwareUpdateCommand FirmwareUpdateCommand { get; private set; }
        public LanguageCommand LanguageCommand { get; private set; }
        public SavePresetPermanentlyCommand SavePresetPermanentlyCommand { get; private set; }
        public ShowDeviceInfosCommand ShowDeviceInfosCommand { get; private set; }
        public ResetDeviceCommand ResetDeviceCommand { get; private set; }
        public FirmwareUpdateMicrocontrollerCommand FirmwareUpdateMicrocontrollerCommand { get; private set; }
        public ShowAdminModeCommand ShowAdminModeCommand { get; private set; }
        public TotalFirmwareUpdateCommand TotalFirmwareUpdateCommand { get; private set; }
        public SaveFactoryPresetsCommand SaveFactoryPresetsCommand { get; private set; }
        public ProceedTotalFirmwareUpdateCommand ProceedTotalFirmwareUpdateCommand { get; private set; }
        public ShowDataSheetsCommand ShowDataSheetsCommand { get; private set; }
        public UpdateBeamCommand UpdateBeamCommand { get; private set; }
        public AddBeamCommand AddBeamCommand { get; private set; }
        public DeleteBeamCommand DeleteBeamCommand { get; private set; }
        public ShowLimiterCommand ShowLimiterCommand { get; private set; }
        public ResetOutputCommand ResetOutputCommand { get; private set; }
        public LoadOutputCommand LoadOutputCommand { get; private set; }
        public SaveOutputCommand SaveOutputCommand { get; private set; }
        public LoadOutputImageCommand LoadOutputImageCommand { get; private set; }
        public ActivateOnlyOneOutputPlotCommand ActivateOnlyOneOutputPlotCommand { get; private set; }
        public GenerateDirectivityCommand GenerateDirectivityCommand { get; private set; }
        public ImportFIRCommand ImportFIRCommand { get; private set; }
        public SaveMessageLogCommand SaveMessageLogCommand { get; private set; }
        public ClearMessageLogCommand ClearMessageLogCommand { get; private set; }
        public SaveBeamConfigurationCommand SaveBeamConfigurationCommand { get; private set; }
        public ShowOfflineDevicesViewCommand ShowOfflineDevicesViewCommand { get; private set; }
        public ShowNetworkSettingsCommand ShowNetworkSettingsCommand { get; private set; }



        /// <summary>
        /// Built without a reference to this view model; the constructor starts it with StartSilent
        /// once the rest is set up.
        /// </summary>
        public CheckForUpdatesCommand ShowCheckForUpdatesCommand { get; private set; }
        public ClearSerialBufferCommand ClearSerialBufferCommand { get; private set; }
        #endregion

        #region Status Bar and Menu
        private string statusBarText;
        private LogDataTemplateSelector logDataTemplateSelector;

        /// <summary>
        /// Both seeded from Settings.Default in the constructor; their setters only store and
        /// notify.
        /// </summary>
        private bool adminMode;
        private bool beamDeviceOperator;
        public string StatusBarText
        {
            get { return this.statusBarText; }
            set { this.statusBarText = value; OnPropertyChanged("StatusBarText"); }
        }

        public LogDataTemplateSelector LogDataTemplateSelector { get { return this.logDataTemplateSelector; } set { this.logDataTemplateSelector = value; OnPropertyChanged("LogDataTemplateSelector"); } }

        public bool AdminMode { get { return this.adminMode; } set { this.adminMode = value; OnPropertyChanged("AdminMode"); } }

        public bool BeamDeviceOperator { get { return this.beamDeviceOperator; } set { this.beamDeviceOperator = value; OnPropertyChanged("BeamDeviceOperator"); } }

        private int language;

        /// <summary>
        /// Passed as an int to LanguageCommand in the constructor, whereas the skin is passed as
        /// text.
        /// </summary>
        public int Language { get { return this.language; } set { this.language = value; OnPropertyChanged("Language"); } }

        private int skin;
        public int Skin { get { return this.skin; } set { this.skin = value; OnPropertyChanged("Skin"); } }

        /// <summary>
        /// Ratio between neighbouring frequency bins: the bin count formula counts how many steps
        /// by this factor span the lower to the upper boundary. The 1.01 start value is replaced by
        /// the stored setting in the constructor.
        /// </summary>
        private double _frequencyResolution = 1.01;

        public double FrequencyResolution { get { return this._frequencyResolution; } set { this._frequencyResolution = value; OnPropertyChanged("FrequencyResolution"); } }

        /// <summary>
        /// Derived once in the constructor; changing the resolution or the boundaries later does
        /// not recompute it, as their setters only notify.
        /// </summary>
        private int frequencyBinCount;
        public int FrequencyBinCount { get { return this.frequencyBinCount; } set { this.frequencyBinCount = value; OnPropertyChanged("FrequencyBinCount"); } }

        private int frequencyLowerBoundary;
        public int FrequencyLowerBoundary { get { return this.frequencyLowerBoundary; } set { this.frequencyLowerBoundary = value; OnPropertyChanged("FrequencyLowerBoundary"); } }

        private int frequencyUpperBoundary;
        public int FrequencyUpperBoundary { get { return this.frequencyUpperBoundary; } set { this.frequencyUpperBoundary = value; OnPropertyChanged("FrequencyUpperBoundary"); } }

        #endregion 

        #region Progress Adorner

        /// <summary>
        /// Plain notifying values; this class exposes them but never sets them itself.
        /// </summary>
        private bool isAdornerVisible;

        public bool IsAdornerVisible
        {
            get { return this.isAdornerVisible; }
            set { this.isAdornerVisible = value; OnPropertyChanged("IsAdornerVisible"); }
        }

        private int progress;

        public int Progress
        {
            get { return this.progress; }
            set { this.progress = value; OnPropertyChanged("Progress"); }
        }

        #endregion

        #region SnackbarMessageQueue

        /// <summary>
        /// Every snackbarMessage overload enqueues into whatever queue this field holds at the time
        /// of the call.
        /// </summary>
        private SnackbarMessageQueue snackbarMessageQueue = new SnackbarMessageQueue();

        public SnackbarMessageQueue SnackbarMessageQueue
        {
            get { return this.snackbarMessageQueue; }
            set { this.snackbarMessageQueue = value; OnPropertyChanged("SnackbarMessageQueue"); }
        }
        #endregion

        #region Public Devices View
        private ICollectionView devicesCV;
        /// <summary>
        /// Assigned by updateDevicesCV, which points it at the default view of setup.Devices.
        /// </summary>
        public ICollectionView DevicesCV
        {
            get { return this.devicesCV; }
            set { this.devicesCV = value; OnPropertyChanged("DevicesCV"); }
        }
        #endregion
        #region Firmware Update Variables

        private bool isFirmwareUpdateRunning;

        public bool IsFirmwareUpdateRunning
        {
            get { return this.isFirmwareUpdateRunning; }
            set
            {
                this.isFirmwareUpdateRunning = value;
                OnPropertyChanged("IsFirmwareUpdateRunning");
            }
        }

        #endregion

        #region Constructor
        public MainViewModel()
        {
            // ApplicationSettingsBase.Upgrade carries stored user settings over from an earlier
            // installed version; it runs before the reads below so they see the carried values.
            Settings.Default.Upgrade();
            logDataTemplateSelector = new LogDataTemplateSelector(this);
            signalGenerator = new SignalGenerator(this);
            AdminMode = Settings.Default.AdminMode;
            BeamDeviceOperator = Settings.Default.BeamDeviceOperator;
            Language = Settings.Default.Language;
            Skin = Settings.Default.Skin;
            FrequencyLowerBoundary = Settings.Default.FrequencyLowerBoundary;
            FrequencyUpperBoundary = Settings.Default.FrequencyUpperBoundary;
            FrequencyResolution = Settings.Default.FrequencyResolution;
            // Counts the geometric steps from the lower to the upper boundary: with 20 and 20000
            // and resolution 1.01, ln(1000)/ln(1.01) is about 694.2, which rounds up to 695. Both
            // boundaries are ints, so their ratio is truncated first (20000/30 gives 666). A lower
            // boundary of 0 throws DivideByZeroException, and a resolution of exactly 1 gives an
            // infinite quotient that Convert.ToInt32 rejects with OverflowException.
            FrequencyBinCount = Convert.ToInt32(Math.Ceiling(Math.Log(FrequencyUpperBoundary / FrequencyLowerBoundary) / Math.Log(FrequencyResolution)));
            // Must come before the Execute calls below, which use command properties that stay
            // null until this runs.
            initializeCommands();
            SkinCommand.Execute(Skin.ToString());
            LanguageCommand.Execute(language);

            // PortsChanged is static and nothing here unsubscribes, so it keeps this view model
            // referenced; each port change triggers a serial ping through RefreshDevicesCommand.
            SerialPortService.PortsChanged += SerialPortService_PortsChanged;
            // Lets a change of Setup's current device rebuild the channel strips and hook the
            // device's preset notices.
            setup.PropertyChanged += Setup_PropertyChanged;
            ShowCheckForUpdatesCommand.StartSilent();
        }


        /// <summary>
        /// Adds one demo entry per listed model: five MultiDevices and eight BeamDevices, each with
        /// IsDemo set. If a constructor throws, the entries added before it stay, the rest are
        /// skipped, and the error is shown with details. updateDevicesCV runs in either case. Each
        /// call appends another full set without checking for existing entries.
        /// </summary>
        public void createOfflineDevices()
        {
            try
            {
                setup.Devices.Add(new MultiDevice("hd Qi5002", this) { IsDemo = true });
                setup.Devices.Add(new MultiDevice("hd Qi5004", this) { IsDemo = true });
                setup.Devices.Add(new MultiDevice("hd P12", this) { IsDemo = true });
                setup.Devices.Add(new MultiDevice("hd P15", this) { IsDemo = true });
                setup.Devices.Add(new MultiDevice("hd P18", this) { IsDemo = true });

                setup.Devices.Add(new BeamDevice("hd ML8Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd ML16Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd ML24Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd ML32Beam", this) { IsDemo = true });

                setup.Devices.Add(new BeamDevice("hd PL8Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd PL16Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd PL24Beam", this) { IsDemo = true });
                setup.Devices.Add(new BeamDevice("hd PL32Beam", this) { IsDemo = true });
            }

            catch (Exception e)
            {
                snackbarMessage(Resources.ErrorCreatingDevices, SeverityEnum.Error, e);
            }
            updateDevicesCV();
        }

        /// <summary>
        /// Gives each command this view model; LoadPresetCommand also receives the setup instance
        /// that exists at that moment, and CheckForUpdatesCommand receives nothing.
        /// </summary>
        public void initializeCommands()
        {
            DebugCommand = new DebugCommand(this);
            ResetRoutingMatrixCommand = new ResetRoutingMatrixCommand(this);
            LoadDeviceCommand = new LoadDeviceCommand(this);
            SaveDeviceCommand = new SaveDeviceCommand(this);
            UserManualCommand = new UserManualCommand(this);
            ResetPresetCommand = new ResetPresetCommand(this);
            LoadPresetCommand = new LoadPresetCommand(setup, this);
            SavePresetCommand = new SavePresetCommand(this);
            ShowInfoCommand = new ShowInfoCommand(this);
            SkinCommand = new SkinCommand(this);
            RefreshDevicesCommand = new RefreshDevicesCommand(this);
            FirmwareUpdateCommand = new FirmwareUpdateCommand(this);
            LanguageCommand = new LanguageCommand(this);
            SavePresetPermanentlyCommand = new SavePresetPermanentlyCommand(this);
            ShowDeviceInfosCommand = new ShowDeviceInfosCommand(this);
            ResetDeviceCommand = new ResetDeviceCommand(this);
            FirmwareUpdateMicrocontrollerCommand = new FirmwareUpdateMicrocontrollerCommand(this);
            ShowAdminModeCommand = new ShowAdminModeCommand(this);
            TotalFirmwareUpdateCommand = new TotalFirmwareUpdateCommand(this);
            SaveFactoryPresetsCommand = new SaveFactoryPresetsCommand(this);
            ProceedTotalFirmwareUpdateCommand = new ProceedTotalFirmwareUpdateCommand(this);
            ShowDataSheetsCommand = new ShowDataSheetsCommand(this);
            UpdateBeamCommand = new UpdateBeamCommand(this);
            AddBeamCommand = new AddBeamCommand(this);
            DeleteBeamCommand = new DeleteBeamCommand(this);
            GenerateDirectivityCommand = new GenerateDirectivityCommand(this);
            ImportFIRCommand = new ImportFIRCommand(this);
            SaveMessageLogCommand = new SaveMessageLogCommand(this);
            ClearMessageLogCommand = new ClearMessageLogCommand(this);
            SaveBeamConfigurationCommand = new SaveBeamConfigurationCommand(this);
            ShowOfflineDevicesViewCommand = new ShowOfflineDevicesViewCommand(this);
            ShowNetworkSettingsCommand = new ShowNetworkSettingsCommand(this);

            ShowCheckForUpdatesCommand = new CheckForUpdatesCommand();
            ClearSerialBufferCommand = new ClearSerialBufferCommand(this);
        }


        #endregion

        /// <summary>
        /// Returns the first loaded sheet whose DeviceType equals name. With no match, a new
        /// placeholder MultiDataSheet is built on every call and not stored: one input, one output,
        /// one preset, a 48000 sampling rate, a maximal delay of 100, and voltage lists holding the
        /// single value 1.
        /// </summary>
        public DataSheet GetDataSheet(string name)
        {
            foreach (DataSheet myDataSheet in dataSheets)
            {
                if (myDataSheet.DeviceType.Equals(name))
                {
                    return myDataSheet;
                }
            }
            return new MultiDataSheet
            {
                DeviceType = Resources.UnknownDevice,
                NumberOfInputs = 1,
                NumberOfOutputs = 1,
                NumberOfPresets = 1,
                MaximalDelay = 100,
                NumberOfFIRFilters = 16,
                NumberOfFIRFilterTaps = 384,
                NumberOfIIRFilters = 16,
                RMSVoltageMax = new List<double>() { 1 },
                PeakVoltageMax = new List<double>() { 1 },
                InputClipLevel = 1,
                SamplingRate = 48000,
            };
        }


        /// <summary>
        /// Reads the whole list from datasheets.dsxml under Setup.LandeBexFolder, then appends each
        /// sheet to dataSheets, which raises one collection notice per item. A read failure, or a
        /// null result that makes the foreach throw, is caught and shown as an error snackbar. A
        /// second call appends duplicates.
        /// </summary>
        public void loadDataSheets()
        {
            try
            {
                foreach (DataSheet myDataSheet in Serializer.DeSerializeObject<List<DataSheet>>(Path.Combine(Setup.LandeBexFolder, "datasheets", "datasheets.dsxml")))
                {
                    dataSheets.Add(myDataSheet);
                }
            }
            catch (System.Exception e)
            {
                snackbarMessage(Resources.ErrorLoadingDatasheets, SeverityEnum.Error, e);
            }
            
        }


        private void SerialPortService_PortsChanged(object sender, PortsChangedArgs e)
        {
            RefreshDevicesCommand.serialPing();
        }


        #region EventHandler
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local first means a subscriber removed between the null check
        /// and the call cannot cause a NullReferenceException.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Message Handling

        public void snackbarMessage(object msg, SeverityEnum severity = SeverityEnum.Default)
        {
            snackbarMessageQueue.Enqueue(msg, severity);
        }

        public void snackbarMessage(Exception exc)
        {
            // A null exception yields an empty error message instead of a NullReferenceException.
            snackbarMessageQueue.Enqueue(exc?.ToString() ?? "", SeverityEnum.Error);
        }

        public void snackbarMessage(object msg, SeverityEnum severity, string details)
        {
            // Adds a Details action; clicking it shows the given text in a MessageBox.
            snackbarMessageQueue.Enqueue(msg, severity, "Details", delegate { MessageBox.Show(details); });
        }

        public void snackbarMessage(object msg, SeverityEnum severity, Exception exc)
        {
            // Same as above, but the text is the exception's ToString (type, message and stack
            // trace), built only when Details is clicked.
            snackbarMessageQueue.Enqueue(msg, severity, "Details", delegate { MessageBox.Show(exc.ToString()); });
        }

        #endregion

        #region Device Handling

        /// <summary>
        /// Returns early while there is no setup or device list. Otherwise it runs synchronously on
        /// the UI thread and points DevicesCV at the collection's default view, grouped by Type and
        /// sorted by Type, then by DataSheet.DeviceType.
        /// </summary>
        public void updateDevicesCV()
        {
            if (setup == null || setup.Devices == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // GetDefaultView hands back the same shared view for the same collection, so
                // settings made here also affect other bindings to setup.Devices.
                this.DevicesCV = CollectionViewSource.GetDefaultView(setup.Devices);
                 PropertyGroupDescription groupDescription = new PropertyGroupDescription("Type");
                // Clearing first keeps a single grouping level when this runs more than once.
                DevicesCV.GroupDescriptions.Clear();
                DevicesCV.GroupDescriptions.Add(groupDescription);
                DevicesCV.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
                DevicesCV.SortDescriptions.Add(new SortDescription("DataSheet.DeviceType", ListSortDirection.Ascending));
                // Refresh reapplies grouping and sorting to the current items.
                DevicesCV.Refresh();
            }));
        }

        /// <summary>
        /// The channel strips follow the current device. Every device selected once keeps this
        /// handler, so only notices of the current one count.
        /// </summary>
        private void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentDevice")
                return;
            if (CurrentDevice != null)
            {
                // Removing before adding keeps exactly one subscription when the same device is
                // chosen again; removing a handler that is not attached does nothing.
                CurrentDevice.PropertyChanged -= CurrentDevice_PropertyChanged;
                CurrentDevice.PropertyChanged += CurrentDevice_PropertyChanged;
            }
            // Runs even when the new current device is null, so the strips are cleared.
            updateChannelControls();
        }

        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentPreset change triggers a rebuild; other device properties are ignored.
            if (e.PropertyName == "CurrentPreset" && sender == CurrentDevice)
                updateChannelControls();
        }

        /// <summary>
        /// Rebuilds one strip per input and output of the current preset. The controls are built on
        /// the UI thread, and after CurrentDevice is set, because their view models read it.
        /// </summary>
        public void updateChannelControls()
        {
            // Dispatcher.Invoke blocks the caller until the work finishes, and runs the work
            // directly when it is already called from the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing before the null check means a deselected device leaves both lists
                // empty.
                InputControls.Clear();
                OutputControls.Clear();
                if (CurrentDevice == null)
                    return;
                // Strips are added in the order that GetInputs and GetOutputs return, and each one
                // builds its own view model around its channel.
                foreach (Input input in CurrentDevice.GetInputs())
                    InputControls.Add(new InputControl(input, this));
                foreach (Output output in CurrentDevice.GetOutputs())
                    OutputControls.Add(new OutputControl(output, this));
            }));
        }

        #endregion

    }
}
