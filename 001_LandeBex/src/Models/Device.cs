/*
 * Acts as the abstract base for a signal-processing device with inputs, outputs, presets, filters
 * and limiters. Every setter raises PropertyChanged so bound WPF views stay current. Setters such
 * as Name, GpioMode and AutoPowerOnMode build a Message and pass it to sendMessage. sendMessage
 * encodes the message with CreateMessageString, which falls back to the derived
 * CreateSpecificMessageString, appends a terminator for some firmware versions, sends it through
 * the communicator, may wait for the reply in WaitForAnswer, and logs it in Messages on the
 * captured dispatcher. SynchronizePresetWrapper runs the derived SynchronizePreset on a worker
 * thread behind a progress window and then redraws both magnitude plots. The plot helpers fill
 * pre-sized OxyPlot series bin by bin over a log-spaced frequency grid taken from MainViewModel,
 * converting linear magnitudes to dB and wrapping or unwrapping phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using LandeBex.ViewModels;
using LandeBex.Misc;
using LandeBex.Utils;
using LandeBex.Properties;
using LandeBex.Views;
using System.Windows.Threading;
using LandeBex.Enums;

namespace LandeBex.Models
{
  /// <summary>
  /// Derived classes supply the DataSheet, the inputs and outputs, reply parsing, preset sync, plot
  /// colours and the plot axes and series; the base keeps the shared encode, send, log and plot
  /// logic.
  /// </summary>
  public abstract class Device : INotifyPropertyChanged, IWriteableToDocument
  {
    #region Declaration of variables
    /// <summary>
    /// Gives access to the snackbar error display, the status bar text, the admin-mode flag, the
    /// current device used when reading XML, and the frequency grid (lower boundary, resolution,
    /// bin count) that all plot helpers share.
    /// </summary>
    public MainViewModel mainViewModel;
    /// <summary>
    /// Read by UpdateInputPlot, whose input order must match listOfInputSeries index for index.
    /// </summary>
    protected Preset currentPreset;

    /// <summary>
    /// Drives Type: offline maps to DeviceTypeEnum.offline, and every other value counts as online
    /// unless IsDemo is set.
    /// </summary>
    protected ConnectionStatus connectionStatus;
    protected StatusType status;

    protected int id;

    /// <summary>
    /// Null means there is no hardware link: sendMessage then marks messages as sent without
    /// transmitting, WaitForAnswer returns at once, and CommunicatorMeta reports "Demo".
    /// </summary>
    protected ICommunicator communicator;
    /// <summary>
    /// Only written by the CommunicatorMeta setter; the getter reads the communicator instead of
    /// this field.
    /// </summary>
    protected string communicatorMeta;
    protected bool isEthernetCommunicator;

    /// <summary>
    /// Compared with the MessageHelper version thresholds to decide whether a terminator is
    /// appended and whether replies are awaited and checked.
    /// </summary>
    protected Version firmwareVersion;
    protected bool isLocked;
    protected bool isQTSeries;
    protected bool maintenanceMode;

    protected double[] inputPrimaryLevels;
    protected double[] inputSecondaryLevels;
    protected double[] outputLevels;

    protected int numberOfInputs;
    protected int numberOfOutputs;

    protected SleepTimer sleepTimer;

    protected GPIOModeEnum gpioMode;

    protected DateTime saveDate;

    private bool sendMessagesActivated = false;
    private Message selectedMessage;

    protected string name = "";
    private ObservableCollection<Preset> presets = new ObservableCollection<Preset>();

    protected string manualMessage = "";

    /// <summary>
    /// Cleared for the duration of SynchronizePresetWrapper and set again afterwards.
    /// </summary>
    protected bool refreshModificationDateActivated = true;

    protected bool autoPowerOnMode = true;

    /// <summary>
    /// The axes and plot models are assigned by derived classes; refreshAxis needs all four axes
    /// and both models to be set.
    /// </summary>
    protected OxyPlot.Axes.LinearAxis magnitudeAxis;
    protected OxyPlot.Axes.LinearAxis magnitudeAxis2;
    protected OxyPlot.Axes.LogarithmicAxis frequencyAxis;
    protected OxyPlot.Axes.LogarithmicAxis frequencyAxis2;
    protected OxyPlot.PlotModel plotModelOutputMagnitude;
    protected OxyPlot.PlotModel plotModelInputMagnitude;

    protected MyBindingList<Message> messages = new MyBindingList<Message>(); // To save and show the messages

    /// <summary>
    /// Series i is drawn for output i of GetOutputs(). Each series must already hold
    /// FrequencyBinCount points, because the updaters overwrite Points[j] by index instead of
    /// adding points.
    /// </summary>
    protected List<OxyPlot.Series.LineSeries> listOfOutputSeries = new List<OxyPlot.Series.LineSeries>();
    /// <summary>
    /// Same layout, for the inputs of currentPreset.
    /// </summary>
    protected List<OxyPlot.Series.LineSeries> listOfInputSeries = new List<OxyPlot.Series.LineSeries>();

    private bool isDemo;
    /// <summary>
    /// SynchronizePresetWrapper writes this field directly, which bypasses the IsBusy change
    /// notification.
    /// </summary>
    protected bool isBusy;
    protected int progress;
    protected bool progressIsIndeterminate;
    protected ProgressView progressView;
    protected ProgressViewModel progressViewModel;

    /// <summary>
    /// Dispatcher of the thread that constructed the device; Execute and the message log in
    /// sendMessage marshal their work onto it.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    #endregion

    #region Constructor
    // Der Konstruktor
    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="mainViewModel"></param>
    protected Device(MainViewModel mainViewModel)
    {
      this.mainViewModel = mainViewModel;
      // Captured here so that later calls from worker threads can reach this thread; a device
      // built off the UI thread would bind these calls to that other thread instead.
      _dispatcher = Dispatcher.CurrentDispatcher;
      // Any change inside the message list re-raises PropertyChanged("Messages"); the Messages
      // setter moves this subscription when the list is replaced.
      messages.ListChanged += new ListChangedEventHandler(Messages_ListChanged);

      sleepTimer = new SleepTimer(this, false, -80, 300); // -80 dB and 300 mins by default
    }
    #endregion

    #region PropertyChanged and other INotifyPropertyChanged stuff
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      // Raises nothing when no view has subscribed.
      if (PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    /// <summary>
    /// Supplies the sampling rate and FIR tap count behind SamplingRate and deltaTau.
    /// </summary>
    public abstract DataSheet DataSheet { get; set; }

    #region Properties
    public string Name
    {
      get => name;
      // Setting the name also sends a changeDeviceName message, "7(1)" followed by the name, but
      // only while SendMessagesActivated is true.
      set
      {
        name = value;
        this.OnPropertyChanged("Name");
        var msg = new Message(Message.MessageType.changeDeviceName, new object[] { }, new object[] { this.name });
        this.sendMessage(msg);
      }
    }
    public ObservableCollection<Preset> Presets { get => presets; set { presets = value; this.OnPropertyChanged("Presets"); } }
    public Preset CurrentPreset { get => currentPreset; set { currentPreset = value; this.OnPropertyChanged("CurrentPreset"); } }
    public SyncView SyncView { get; set; }
    /// <summary>
    /// Type depends on the connection status, so both property names are raised.
    /// </summary>
    public ConnectionStatus ConnectionStatus { get => this.connectionStatus; set { this.connectionStatus = value; this.OnPropertyChanged("ConnectionStatus"); OnPropertyChanged("Type"); } }
    public StatusType Status
    {
      get => status;
      set
      {
        status = value;
        OnPropertyChanged("Status");
        OnPropertyChanged("Type");
        // Assigning through the property raises ConnectionStatus and Type again; a master device
        // always ends up offline and any other status online.
        ConnectionStatus = status == StatusType.master ? ConnectionStatus.offline : ConnectionStatus.online;
      }
    }
    public int ID { get => this.id; set { this.id = value; this.OnPropertyChanged("ID"); } }
    public ICommunicator Communicator { get => this.communicator; set { communicator = value; OnPropertyChanged("Communicator"); } }
    public string CommunicatorMeta
    {
      // Returns the communicator's own meta information, or "Demo" when there is no communicator.
      get { return communicator == null ? "Demo" : communicator.GetMetaInformation(); }
      set { communicatorMeta = value; this.OnPropertyChanged("CommunicatorMeta"); }
    }
    public string ManualMessage
    {
      get => manualMessage;
      // The text is logged as a manualMessage entry on the application dispatcher and written raw
      // to the communicator, without a terminator and regardless of SendMessagesActivated. The
      // property is then cleared and raised a second time, so a bound input box empties after each
      // send.
      set
      {
        manualMessage = value;
        this.OnPropertyChanged("ManualMessage");
        Message message = new Message(Message.MessageType.manualMessage, new object[] { }, new object[] { });
        message.MsgString = manualMessage;
        Application.Current.Dispatcher.Invoke(() => Messages.Add(message));
        Communicator?.Send(manualMessage);
        manualMessage = "";
        this.OnPropertyChanged("ManualMessage");
      }
    }
    /// <summary>
    /// True only when both hold: the communicator is an EthernetCommunicator and this device is a
    /// BeamDevice.
    /// </summary>
    public bool IsEthernetCommunicator => communicator is EthernetCommunicator && this is BeamDevice;

    public Version FirmwareVersion { get => firmwareVersion; set { firmwareVersion = value; OnPropertyChanged("FirmwareVersion"); } }
    public bool IsLocked { get => isLocked; set { isLocked = value; this.OnPropertyChanged("IsLocked"); } }
    public bool IsQTSeries { get => isQTSeries; set { isQTSeries = value; this.OnPropertyChanged("IsQTSeries"); } }
    public bool MaintenanceMode { get => maintenanceMode; set { maintenanceMode = value; this.OnPropertyChanged("MaintenanceMode"); } }

    public double[] InputPrimaryLevels { get => inputPrimaryLevels; set { inputPrimaryLevels = value; OnPropertyChanged("InputPrimaryLevels"); } }
    public double[] InputSecondaryLevels { get => inputSecondaryLevels; set { inputSecondaryLevels = value; OnPropertyChanged("InputSecondaryLevels"); } }
    public double[] OutputLevels { get => outputLevels; set { outputLevels = value; OnPropertyChanged("OutputLevels"); } }

    public bool RefreshModificationDateActivated { get => refreshModificationDateActivated; set => refreshModificationDateActivated = value; }

    public int NumberOfInputs => numberOfInputs;
    public int NumberOfOutputs => numberOfOutputs;
    public int SamplingRate => DataSheet.SamplingRate;
    /// <summary>
    /// Half the FIR length expressed in seconds, which UpdatePhaseSeries subtracts as a delay. For
    /// example, 1024 taps at 48000 Hz give 512 / 48000 ≈ 0.0107 s. The 2d literal makes the
    /// division floating-point.
    /// </summary>
    public double deltaTau => DataSheet.NumberOfFIRFilterTaps / 2d / DataSheet.SamplingRate;

    public SleepTimer SleepTimer { get => this.sleepTimer; set { this.sleepTimer = value; this.OnPropertyChanged("SleepTimer"); } }
    public GPIOModeEnum GpioMode
    {
      get => gpioMode;
      set
      {
        // The new mode is sent as its integer value in a setGPIOMode message, "108(1)n".
        gpioMode = value;
        this.OnPropertyChanged("GpioMode");
        var msg = new Message(Message.MessageType.setGPIOMode, new object[] { (int)gpioMode }, new object[] { });
        this.sendMessage(msg);
      }
    }
    public bool AutoPowerOnMode
    {
      get => autoPowerOnMode;
      set
      {
        // Sent as setAutoPowerOnMode: "114(1)1" for on and "114(1)0" for off.
        autoPowerOnMode = value;
        this.OnPropertyChanged("AutoPowerOnMode");
        var msg = new Message(Message.MessageType.setAutoPowerOnMode, new object[] { autoPowerOnMode }, new object[] { });
        this.sendMessage(msg);
      }
    }

    public DateTime SaveDate { get => saveDate; set { this.saveDate = value; OnPropertyChanged("SaveDate"); } }
    /// <summary>
    /// Unhooks the change handler from the old list before hooking the new one, so a replaced list
    /// no longer raises Messages on this device and the new one does.
    /// </summary>
    public MyBindingList<Message> Messages { get => messages; set { messages.ListChanged -= new ListChangedEventHandler(Messages_ListChanged); messages = value; messages.ListChanged += new ListChangedEventHandler(Messages_ListChanged); OnPropertyChanged("Messages"); } }

    public bool SendMessagesActivated { get => sendMessagesActivated; set { sendMessagesActivated = value; OnPropertyChanged("SendMessagesActivated"); } }
    public Message SelectedMessage { get => selectedMessage; set { selectedMessage = value; this.OnPropertyChanged("SelectedMessage"); } }

    public bool FirmwareUpdateNotFinished { get; set; }
    public bool FirmwareUpdateSuccessful { get; set; }
    public bool DeviceTypeHasChanged { get; set; }
    public PlotModel PlotModelOutputMagnitude { get => plotModelOutputMagnitude; set { plotModelOutputMagnitude = value; OnPropertyChanged("PlotModelOutputMagnitude"); } }
    public PlotModel PlotModelInputMagnitude { get => plotModelInputMagnitude; set { plotModelInputMagnitude = value; OnPropertyChanged("PlotModelInputMagnitude"); } }

    public bool IsDemo { get => isDemo; set { isDemo = value; OnPropertyChanged("IsDemo"); OnPropertyChanged("Type"); } }
    /// <summary>
    /// IsDemo takes precedence over the connection status; sync and notSync both map to online.
    /// </summary>
    public DeviceTypeEnum Type => isDemo ? DeviceTypeEnum.demo : connectionStatus == ConnectionStatus.offline ? DeviceTypeEnum.offline : DeviceTypeEnum.online;

    public bool IsBusy { get => isBusy; set { isBusy = value; OnPropertyChanged("IsBusy"); } }
    public int Progress
    {
      get => progress;
      set
      {
        // Forwarded to an open progress window's view model so the window follows the device's
        // progress.
        progress = value;
        OnPropertyChanged("Progress");
        if (progressViewModel != null)
          progressViewModel.Progress = progress;
      }
    } // 0 - 100
    public bool ProgressIsIndeterminate
    {
      get => progressIsIndeterminate;
      set
      {
        // Forwarded in the same way as Progress.
        progressIsIndeterminate = value;
        OnPropertyChanged("ProgressIsIndeterminate");
        if (progressViewModel != null)
          progressViewModel.IsIndeterminate = progressIsIndeterminate;
      }
    }
    public ProgressView ProgressView { get => progressView; set { progressView = value; OnPropertyChanged("ProgressView"); } }
    public ProgressViewModel ProgressViewModel { get => progressViewModel; set { progressViewModel = value; OnPropertyChanged("ProgressViewModel"); } }
    protected Dispatcher Dispatcher => _dispatcher;
    #endregion

    #region Methods
    protected void Execute(Action action)
    {
      // Runs the action inline on the dispatcher thread; on any other thread, Invoke blocks the
      // caller until the action has run at DataBind priority.
      if (Dispatcher.CheckAccess())
      {
        // we are already on the Dispatcher thread
        action();
      }
      else
      {
        Dispatcher.Invoke(DispatcherPriority.DataBind, action);
      }
    }
    /// <summary>
    /// Relays any change inside the list as a change of the whole Messages property.
    /// </summary>
    protected void Messages_ListChanged(object sender, ListChangedEventArgs e) => OnPropertyChanged("Messages");

    public void createAndShowProgressView(int type)
    {
      // The integer type is passed straight to ProgressView. The current progress values are
      // copied into the new view model, because the Progress setters only forward once a view
      // model exists.
      ProgressView = new ProgressView(this, type, mainViewModel);
      ProgressViewModel = (ProgressView.DataContext as ProgressViewModel);
      ProgressViewModel.Progress = this.progress;
      ProgressViewModel.IsIndeterminate = this.progressIsIndeterminate;
      ProgressView.Show();
      ProgressView.Activate();
    }

    public void closeProgressView()
    {
      // Does nothing when no progress window was created. The progress values are reset through
      // the properties, which also reset the window's view model, before CloseAction closes it.
      if (progressViewModel != null)
      {
        ProgressIsIndeterminate = false;
        Progress = 0;
        progressViewModel.CloseAction();
      }
    }

    /// <summary>
    /// async void, so callers cannot await it and exceptions here are not returned to them; a
    /// failed sync is shown as a snackbar message.
    /// Modification-date refresh is suspended during the sync and restored before the LED timer
    /// message is sent.
    /// </summary>
    public async void SynchronizePresetWrapper(Preset preset)
    {
      // An indeterminate progress window of type 8 is shown before any work starts.
      ProgressIsIndeterminate = true;
      createAndShowProgressView(8);

      isBusy = true;
      this.RefreshModificationDateActivated = false;
      try
      {
        // SynchronizePreset runs on the thread pool. When this method is started on the UI thread,
        // the code after the await resumes there, so the later plot and window updates happen on
        // that thread.
        await Task.Run(() => this.SynchronizePreset(preset));
      }
      catch (Exception e)
      {
        mainViewModel.snackbarMessage(e);
      }
      // Restored before the LED-timer message is sent, whether or not the sync threw.
      this.RefreshModificationDateActivated = true;

      Message msg3 = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[] { }); // Refresh modification time
      // Goes out as "5(1)1"; like every other message, it is dropped while SendMessagesActivated
      // is false.
      sendMessage(msg3);

      isBusy = false;
      // Both magnitude plots are redrawn from the synchronized preset before the progress window
      // closes.
      UpdateInputPlot();
      UpdateOutputPlotSeries();

      ProgressIsIndeterminate = false;
      closeProgressView();
    }

    public void hideProgressView()
    {
      if (progressView != null)
        progressView.Visibility = Visibility.Hidden;
    }
    public void setProgressViewVisible()
    {
      // Only a window that has finished loading is made visible again.
      if (progressView != null && progressView.IsLoaded)
        progressView.Visibility = Visibility.Visible;
    }

    public abstract void Reset(bool sendMessages);
    public abstract void Send(IProgress<int> progressHandler);
    public abstract void Load(Device readDevice);
    public abstract void OverwriteDevice(IProgress<int> progressHandler);
    public abstract void SynchronizeDevice(IProgress<int> progressHandler);
    public abstract void SynchronizePreset(Preset preset);
    public abstract void SynchronizeAllPresets(IProgress<int> progressHandler);
    public abstract void ResetAndSend(IProgress<int> progressHandler);
    /// <summary>
    /// Called by CreateMessageString for every message type it does not handle itself. It must set
    /// MsgString to begin with a number followed by '(', because the number is parsed from that
    /// prefix afterwards.
    /// </summary>
    public abstract void CreateSpecificMessageString(Message message);

    /// <summary>
    /// Creates a string to send to the device according to a certain message.
    /// </summary>
    /// <param name="message"></param>
    public void CreateMessageString(Message message)
    {
      // Every branch writes MsgString as "number(parameters)values" and usually a readable
      // Description for the log and status bar. Casts such as (int)message.Parameters[0] unbox, so
      // each object must hold exactly the expected type; a boxed double read as an int throws
      // InvalidCastException.
      switch (message.Type)
      {
        case Message.MessageType.error:
          // The error text itself becomes the wire string, so it too must begin with a number and
          // '(' for the parse after the switch.
          message.MsgString = (string)message.Parameters[0];
          message.Description = message.MsgString;
          break;
        case Message.MessageType.requestDeviceInfos:
          // Fixed request strings like this carry no values of their own.
          message.MsgString = "1(1)1";
          message.Description = "Request device infos";
          break;
        case Message.MessageType.successfullyRegistered:
          message.MsgString = "3(1)1";
          break;
        case Message.MessageType.changeDeviceInfos:
          // Values are read by position: type, ID, version, preset number, sync flag, QT flag,
          // name. For example, "T", 3, 1.2.0, 4, true, false, "Hall" give
          // "4(1)T;3;1.2.0;4;1;0;Hall".
          var type = (string)message.Values[0];
          var id = Convert.ToString(message.Values[1]);
          var version = message.Values[2].ToString();
          var presetNumber = (int)message.Values[3];
          var syncState = (bool)message.Values[4] ? 1 : 0; // inSync yes or no
          var qtSeries = (bool)message.Values[5] ? 1 : 0; // isQTSeries yes or no
          var name = (string)message.Values[6];
          message.MsgString = "4(1)" + type + ";" + id + ";" + version + ";" + presetNumber.ToString() + ";" + syncState.ToString() + ";" + qtSeries.ToString() + ";" + name;
          message.Description = "Device infos changed - type: " + type + ", ID: " + id + ", Version: " + version + ", Current preset number: " + presetNumber.ToString() + ", name: " + name;
          break;
        case Message.MessageType.controlLEDTimer:
          // true gives "5(1)1" and false gives "5(0)1"; the state sits inside the parentheses, not
          // in the value part.
          int ledstate = (bool)message.Parameters[0] ? 1 : 0; // timerstate on or off
          message.MsgString = "5(" + ledstate.ToString() + ")1";
          if (ledstate == 0)
          {
            message.Description = "LED Timer Off";
          }
          else
          {
            message.Description = "LED Timer On";
          }
          break;
        case Message.MessageType.changeDeviceName:
          // All sections of a switch share one scope, so this assigns the local declared in the
          // changeDeviceInfos section, not the device's name field.
          name = (string)message.Values[0];
          message.MsgString = "7(1)" + name;
          message.Description = "Device name changed: " + name;
          break;
        case Message.MessageType.controlMaintenanceMode:
          // Same layout as the LED timer: "8(1)1" for on and "8(0)1" for off.
          int mmstate = (bool)message.Parameters[0] ? 1 : 0; // state on or off
          message.MsgString = "8(" + mmstate.ToString() + ")1";
          if (mmstate == 0)
          {
            message.Description = "Maintenance Mode Off";
          }
          else
          {
            message.Description = "Maintenance Mode On";
          }
          break;
        case Message.MessageType.rebootDevice:
          message.MsgString = "9(1)1";
          message.Description = "Rebooting System";
          break;
        // Output
        case Message.MessageType.refreshBiquadOfOutput:
          // Parameters hold the output index and the biquad number. Values hold five coefficients,
          // each converted with FixedPoint.to824string and joined with ';', for example
          // "10(2;3)c0;c1;c2;c3;c4".
          var outputIndex = (int)message.Parameters[0];
          var biquadNumber = (int)message.Parameters[1];
          message.MsgString = "10(" + outputIndex.ToString() + ";" + biquadNumber.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]) + ";" + FixedPoint.to824string((double)message.Values[1]) + ";" + FixedPoint.to824string((double)message.Values[2]) + ";" + FixedPoint.to824string((double)message.Values[3]) + ";" + FixedPoint.to824string((double)message.Values[4]);
          message.Description = "Biquad of filter " + biquadNumber.ToString() + " of output " + outputIndex.ToString() + " changed to " + message.Values[0]?.ToString() + ", " + message.Values[1]?.ToString() + ", " + message.Values[2]?.ToString() + ", " + message.Values[3]?.ToString() + ", " + message.Values[4]?.ToString();
          break;
        case Message.MessageType.changeDelayOfOutput:
          var delayOut = (int)message.Parameters[0];
          // The delay value must be a boxed int here. Beam devices log the change as a beam
          // parameter change instead of a delay.
          message.MsgString = "13(" + delayOut.ToString() + ")" + FixedPoint.to824string((int)message.Values[0]);
          if (this is BeamDevice)
            message.Description = "Beam Parameters of output " + delayOut.ToString() + " changed";
          else
            message.Description = "Delay of output " + delayOut.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.refreshBiquadOfInput:
          var inputIndex = (int)message.Parameters[0];
          biquadNumber = (int)message.Parameters[1];
          // Input counterpart of message 10, using number 30 and the same five-coefficient layout.
          message.MsgString = "30(" + inputIndex.ToString() + ";" + biquadNumber.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]) + ";" + FixedPoint.to824string((double)message.Values[1]) + ";" + FixedPoint.to824string((double)message.Values[2]) + ";" + FixedPoint.to824string((double)message.Values[3]) + ";" + FixedPoint.to824string((double)message.Values[4]);
          message.Description = "Biquad of filter " + biquadNumber.ToString() + " of input " + inputIndex.ToString() + " changed to " + message.Values[0]?.ToString() + ", " + message.Values[1]?.ToString() + ", " + message.Values[2]?.ToString() + ", " + message.Values[3]?.ToString() + ", " + message.Values[4]?.ToString();
          break;
        case Message.MessageType.changeDelayOfInput:
          var delayInp = (int)message.Parameters[0];
          message.MsgString = "33(" + delayInp.ToString() + ")" + FixedPoint.to824string((int)message.Values[0]);
          message.Description = "Delay of input " + delayInp.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changePhaseOfOutput:
          var inv = (int)message.Parameters[0];
          // Booleans travel as 1 or 0 after the index; for example, output 2 inverted gives
          // "14(2)1".
          var isInv = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "14(" + inv.ToString() + ")" + isInv;
          if ((bool)message.Values[0])
            message.Description = "Phase of output " + inv.ToString() + " on";
          else
            message.Description = "Phase of output " + inv.ToString() + " off";
          break;
        case Message.MessageType.changePhaseOfInput:
          var inpInv = (int)message.Parameters[0];
          var inpIsInv = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "34(" + inpInv.ToString() + ")" + inpIsInv;
          if ((bool)message.Values[0])
            message.Description = "Phase of input " + inpInv.ToString() + " on";
          else
            message.Description = "Phase of input " + inpInv.ToString() + " off";
          break;
        case Message.MessageType.changeLevelOfOutputAmp:
          var amp = (int)message.Parameters[0];
          // Unlike the other levels, this value is sent with its plain ToString, not through
          // FixedPoint.
          message.MsgString = "21(" + amp.ToString() + ")" + message.Values[0]?.ToString();
          if (this is BeamDevice)
            message.Description = "Beam Optimization of output " + amp.ToString() + " changed";
          else
            message.Description = "Level of output amp " + amp.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changeLevelOfOutput:
          var outputIndex2 = (int)message.Parameters[0];
          // Output levels are doubles passed through FixedPoint; input levels use number 35 in the
          // same way.
          message.MsgString = "15(" + outputIndex2.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]);
          message.Description = "Level of output " + outputIndex2.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changeLevelOfInput:
          var inputIndex2 = (int)message.Parameters[0];
          message.MsgString = "35(" + inputIndex2.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]);
          message.Description = "Level of input " + inputIndex2.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changeMuteOfOutput:
          var mut = (int)message.Parameters[0];
          var isMut = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "16(" + mut.ToString() + ")" + isMut;
          if ((bool)message.Values[0])
            message.Description = "Mute of output " + mut.ToString() + " on";
          else
            message.Description = "Mute of output " + mut.ToString() + " off";
          break;
        case Message.MessageType.changeFallbackThresholdOfInput:
          var fallbackInput = (int)message.Parameters[0];
          // Fallback threshold of an input: number 41 with one fixed-point value.
          message.MsgString = "41(" + fallbackInput.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]);
          message.Description = "Fallback Threshold of input " + fallbackInput.ToString() + " changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changePeakLimiterCurveOfOutput:
          var pLCurve = (int)message.Parameters[0];
          int isActive = (bool)message.Values[0] == true ? 1 : 0;
          var holdTime = (double)message.Values[1];
          var attack = (int)message.Values[2];
          int bypass = (bool)message.Values[3] == true ? 1 : 0;
          // Values are the active flag, hold time, attack and bypass flag. The hold time uses the
          // invariant culture, so 0.5 becomes "0.5" even under a culture that writes "0,5". For
          // example, output 1 with true, 0.5, 10, false gives "17(1)1;0.5;10;0".
          message.MsgString = "17(" + pLCurve.ToString() + ")" + isActive.ToString() + ";" + holdTime.ToString(CultureInfo.InvariantCulture) + ";" + attack.ToString() + ";" + bypass.ToString();
          message.Description = "Peak limiter curve of output " + pLCurve.ToString() + " changed";
          break;
        case Message.MessageType.changePeakLimiterCurveOfInput:
          var pLCurveInp = (int)message.Parameters[0];
          isActive = (bool)message.Values[0] == true ? 1 : 0;
          holdTime = (double)message.Values[1];
          attack = (int)message.Values[2];
          bypass = (bool)message.Values[3] == true ? 1 : 0;
          // Input variant, number 37; it reuses the locals declared in the output section.
          message.MsgString = "37(" + pLCurveInp.ToString() + ")" + isActive.ToString() + ";" + holdTime.ToString(CultureInfo.InvariantCulture) + ";" + attack.ToString() + ";" + bypass.ToString();
          message.Description = "Peak limiter curve of input " + pLCurveInp.ToString() + " changed";
          break;
        case Message.MessageType.changeRMSLimiterCurveOfOutput:
          var rMSCurve = (int)message.Parameters[0];
          isActive = (bool)message.Values[0] == true ? 1 : 0;
          var waitTime = (double)message.Values[1];
          var release = (int)message.Values[2];
          bypass = (bool)message.Values[3] == true ? 1 : 0;
          // The RMS curve uses the active flag, wait time, release and bypass flag, laid out like
          // the peak curve: number 18 for outputs and 38 for inputs.
          message.MsgString = "18(" + rMSCurve.ToString() + ")" + isActive.ToString() + ";" + waitTime.ToString(CultureInfo.InvariantCulture) + ";" + release.ToString() + ";" + bypass.ToString();
          message.Description = "RMS limiter curve of output " + rMSCurve.ToString() + " changed";
          break;
        case Message.MessageType.changeRMSLimiterCurveOfInput:
          var rMSCurveInp = (int)message.Parameters[0];
          isActive = (bool)message.Values[0] == true ? 1 : 0;
          waitTime = (double)message.Values[1];
          release = (int)message.Values[2];
          bypass = (bool)message.Values[3] == true ? 1 : 0;
          message.MsgString = "38(" + rMSCurveInp.ToString() + ")" + isActive.ToString() + ";" + waitTime.ToString(CultureInfo.InvariantCulture) + ";" + release.ToString() + ";" + bypass.ToString();
          message.Description = "RMS limiter curve of input " + rMSCurveInp.ToString() + " changed";
          break;
        case Message.MessageType.changePeakLimiterParametersOfOutput:
          var pLParams = (int)message.Parameters[0];
          // The first value must be a boxed int and the second a double; both go through
          // FixedPoint.
          message.MsgString = "19(" + pLParams.ToString() + ")" + FixedPoint.to824string((int)message.Values[0]) + ";" + FixedPoint.to824string((double)message.Values[1]);
          message.Description = "Peak limiter parameters of output " + pLParams.ToString() + " changed";
          break;
        case Message.MessageType.changePeakLimiterParametersOfInput:
          var pLParamsInp = (int)message.Parameters[0];
          message.MsgString = "39(" + pLParamsInp.ToString() + ")" + FixedPoint.to824string((int)message.Values[0]) + ";" + FixedPoint.to824string((double)message.Values[1]);
          message.Description = "Peak limiter parameters of input " + pLParamsInp.ToString() + " changed";
          break;
        case Message.MessageType.changeRMSLimiterParametersOfOutput:
          var rMSParams = (int)message.Parameters[0];
          // Three values in order: double, int, double. The number is 20 here and 40 for inputs.
          message.MsgString = "20(" + rMSParams.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]) + ";" + FixedPoint.to824string((int)message.Values[1]) + ";" + FixedPoint.to824string((double)message.Values[2]);
          message.Description = "RMS limiter parameters of output " + rMSParams.ToString() + " changed";
          break;
        case Message.MessageType.changeClipLimiterCurveOfOutput:
          var cLCurve = (int)message.Parameters[0];
          isActive = (bool)message.Values[0] == true ? 1 : 0;
          var clipThr = (double)message.Values[1];
          // Active flag, then the clip threshold in invariant-culture notation.
          message.MsgString = "22(" + cLCurve.ToString() + ")" + isActive.ToString() + ";" + clipThr.ToString(CultureInfo.InvariantCulture);
          message.Description = "Clip limiter curve of input " + cLCurve.ToString() + " changed";
          break;
        case Message.MessageType.changeRMSLimiterParametersOfInput:
          var inpRMSParams = (int)message.Parameters[0];
          message.MsgString = "40(" + inpRMSParams.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]) + ";" + FixedPoint.to824string((int)message.Values[1]) + ";" + FixedPoint.to824string((double)message.Values[2]);
          message.Description = "RMS limiter parameters of input " + inpRMSParams.ToString() + " changed";
          break;
        case Message.MessageType.changeMuteOfInput:
          var inpMut = (int)message.Parameters[0];
          var inpIsMut = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "36(" + inpMut.ToString() + ")" + inpIsMut;
          if ((bool)message.Values[0])
            message.Description = "Mute of input " + inpMut.ToString() + " on";
          else
            message.Description = "Mute of input " + inpMut.ToString() + " off";
          break;
        case Message.MessageType.changeFIR:
          var preset = (int)message.Parameters[0];
          var xIndex = (int)message.Parameters[1];
          var sector = (int)message.Parameters[2];
          // Parameters are preset, channel index, sector, mode flag and the filter object whose
          // type picks the message number.
          var mode = (bool)message.Parameters[3] == true ? 1 : 0; // cutTo1023 or fillWith0
          var audioFilter = message.Parameters[4];
          var msgtmp = "";
          // Coefficients are written last to first, so Values {a, b, c} become "c;b;a" with no
          // trailing separator.
          for (var i = message.Values.Length - 1; i >= 0; i--)
          {
            msgtmp += FixedPoint.to824string((double)message.Values[i]);
            if (i != 0)
              msgtmp += ";";
          }

          // An Input target gives number 31; anything else gives 11.
          if (audioFilter is Input)
          {
            message.MsgString = "31(" + preset.ToString() + ";" + xIndex.ToString() + ";" + sector.ToString() + ";" + mode.ToString() + ")" + msgtmp;
            message.Description = "FIR filter of preset " + preset.ToString() + " and input " + xIndex.ToString() + " changed";
          }
          else
          {
            message.MsgString = "11(" + preset.ToString() + ";" + xIndex.ToString() + ";" + sector.ToString() + ";" + mode.ToString() + ")" + msgtmp;
            if (this is BeamDevice)
              message.Description = "Beam Parameters of preset " + preset.ToString() + " and output " + xIndex.ToString() + " changed";
            else
              message.Description = "FIR filter of preset " + preset.ToString() + " and output " + xIndex.ToString() + " changed";
          }
          break;
        case Message.MessageType.changeFIRTemp:
          // Temporary variant without preset or mode: 32 for an input and 12 otherwise, with the
          // same reversed coefficient list.
          xIndex = (int)message.Parameters[0];
          sector = (int)message.Parameters[1];
          audioFilter = message.Parameters[2];
          msgtmp = "";
          for (var i = message.Values.Length - 1; i >= 0; i--)
          {
            msgtmp += FixedPoint.to824string((double)message.Values[i]);
            if (i != 0)
              msgtmp += ";";
          }

          if (audioFilter is Input)
          {
            message.MsgString = "32(" + xIndex.ToString() + ";" + sector.ToString() + ")" + msgtmp;
            message.Description = "FIR filter of preset input " + xIndex.ToString() + " temporary changed";
          }
          else
          {
            message.MsgString = "12(" + xIndex.ToString() + ";" + sector.ToString() + ")" + msgtmp;
            if (this is BeamDevice)
              message.Description = "Beam Parameters of output " + xIndex.ToString() + ";" + sector.ToString() + " temporary changed";
            else
              message.Description = "FIR filter of output " + xIndex.ToString() + " temporary changed";
          }

          break;
        case Message.MessageType.changeRoutingMatrix:
          var elementIndex = (int)message.Parameters[0];
          var outputIndex3 = (int)message.Parameters[1];
          var isRouted = (bool)message.Values[0] == true ? 1 : 0;
          // Input index first, then output index; for example, input 1 routed to output 4 gives
          // "51(1;4)1".
          message.MsgString = "51(" + elementIndex.ToString() + ";" + outputIndex3.ToString() + ")" + isRouted.ToString();
          if ((bool)message.Values[0])
            message.Description = "Routing matrix changed: input " + elementIndex.ToString() + " => output " + outputIndex3.ToString() + " routed";
          else
            message.Description = "Routing matrix changed: input " + elementIndex.ToString() + " => output " + outputIndex3.ToString() + " unrouted";
          break;
        case Message.MessageType.changeSignalGeneratorMode:
          // Signal-generator messages use numbers 60 to 64; mode and mute carry a fixed "(1)".
          var sgMode = (int)message.Values[0];
          message.MsgString = "60(1)" + sgMode.ToString();
          message.Description = "Signal generator mode changed to mode " + sgMode.ToString();
          break;
        case Message.MessageType.changeSignalGeneratorMute:
          int sgIsMut = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "61(1)" + sgIsMut.ToString();
          if ((bool)message.Values[0])
            message.Description = "Mute of signal generator on";
          else
            message.Description = "Mute of signal generator off";
          break;
        case Message.MessageType.changeSignalGeneratorParameter:
          int sgPreset = (int)message.Parameters[0];
          int sgParam1 = (int)message.Parameters[1];
          // Parameters are the preset and the parameter number; the value is fixed-point.
          message.MsgString = "62(" + sgPreset.ToString() + ";" + sgParam1.ToString() + ")" + FixedPoint.to824string((double)message.Values[0]);
          message.Description = "Parameter of signal generator changed (number " + sgParam1.ToString() + ", value " + message.Values[0]?.ToString() + ")";
          break;
        case Message.MessageType.changeLevelOfSignalGenerator:
          message.MsgString = "63(1)" + FixedPoint.to824string((double)message.Values[0]);
          message.Description = "Level of signal generator changed to " + message.Values[0]?.ToString();
          break;
        case Message.MessageType.changeOutputOfSignalGenerator:
          sgPreset = (int)message.Parameters[0];
          int isActive2 = (bool)message.Values[0] == true ? 1 : 0;
          message.MsgString = "64(" + sgPreset.ToString() + ")" + isActive2.ToString();
          if ((bool)message.Values[0])
            message.Description = "Signal generator on output " + sgPreset.ToString() + " on";
          else
            message.Description = "Signal generator on output " + sgPreset.ToString() + " off";
          break;
        // Preset
        case Message.MessageType.changeNameOfCurrentPreset:
          // The preset name follows "50(1)" as plain text.
          message.MsgString = "50(1)" + message.Values[0]?.ToString();
          message.Description = "Name of current preset changed to \"" + message.Values[0]?.ToString() + "\"";
          break;
        case Message.MessageType.requestFIRSector:
          // The type of Parameters[3] selects input coefficients (70) or output coefficients (72);
          // preset, channel and sector fill the parentheses.
          if (message.Parameters[3] is Input)
          {
            preset = (int)message.Parameters[0];
            xIndex = (int)message.Parameters[1];
            var section = (int)message.Parameters[2];
            message.MsgString = "70(" + preset.ToString() + ";" + xIndex.ToString() + ";" + section.ToString() + ")1";
            message.Description = "Request FIR coefficients of input " + xIndex.ToString() + " of preset " + preset.ToString() + " (Sector " + section.ToString() + ")";
          }
          else
          {
            preset = (int)message.Parameters[0];
            xIndex = (int)message.Parameters[1];
            var section = (int)message.Parameters[2];
            message.MsgString = "72(" + preset.ToString() + ";" + xIndex.ToString() + ";" + section.ToString() + ")1";
            message.Description = "Request FIR coefficients of output " + xIndex.ToString() + " of preset " + preset.ToString() + " (Sector " + section.ToString() + ")";
          }
          break;
        case Message.MessageType.savePresetPermanently:
          message.MsgString = "80(1)1";
          message.Description = "Save current preset permanently";
          break;
        case Message.MessageType.loadPreset:
          var newPreset = (int)message.Parameters[0];
          var cPSectorRefresh = (int)message.Parameters[1];
          // Parameters are the preset number to load and a sector refresh value; for example, 2
          // and 0 give "81(2;0)1".
          message.MsgString = "81(" + newPreset.ToString() + ";" + cPSectorRefresh.ToString() + ")1";
          message.Description = "Change current preset to preset " + newPreset.ToString() + " (refresh: " + cPSectorRefresh.ToString() + ")";
          break;
        case Message.MessageType.savePresetMeta:
          preset = (int)message.Parameters[0];
          var sector2 = (int)message.Parameters[1];

          // The third parameter is optional, and without it the refresh flag is 0. For example,
          // preset 2, sector 5, refresh true and data "x" give "82(2;5;1)x".
          if (message.Parameters.Length > 2)
          {
            bool refresh = (bool)message.Parameters[2];
            if (refresh)
              message.MsgString = "82(" + preset.ToString() + ";" + sector2.ToString() + ";1)" + message.Values[0]?.ToString();
            else
              message.MsgString = "82(" + preset.ToString() + ";" + sector2.ToString() + ";0)" + message.Values[0]?.ToString();
          }
          else
          {
            message.MsgString = "82(" + preset.ToString() + ";" + sector2.ToString() + ";0)" + message.Values[0]?.ToString();
          }
            
          message.Description = "Save meta data of preset " + preset.ToString() + " (Sector " + sector2.ToString() + ")";
          break;
        case Message.MessageType.requestPresetMeta:
          var presetToRequest = (int)message.Parameters[0];
          var presetSector = (int)message.Parameters[1];
          message.MsgString = "83(" + presetToRequest.ToString() + ";" + presetSector.ToString() + ")1";
          message.Description = "Request meta data of preset " + presetToRequest.ToString() + " (Sector " + presetSector.ToString() + ")";
          break;
        case Message.MessageType.requestPreset:
          presetToRequest = (int)message.Parameters[0];
          presetSector = (int)message.Parameters[1];
          message.MsgString = "85(" + presetToRequest.ToString() + ";" + presetSector.ToString() + ")1";
          message.Description = "Request data of preset " + presetToRequest.ToString() + " (Sector " + presetSector.ToString() + ")";
          break;
        case Message.MessageType.savePreset:
          preset = (int)message.Parameters[0];
          var pReSector = (int)message.Parameters[1];

          // Same optional refresh flag as savePresetMeta, under number 87.
          if (message.Parameters.Length > 2)
          {
            bool refresh = (bool)message.Parameters[2];
            if (refresh)
              message.MsgString = "87(" + preset.ToString() + ";" + pReSector.ToString() + ";1)" + message.Values[0]?.ToString();
            else
              message.MsgString = "87(" + preset.ToString() + ";" + pReSector.ToString() + ";0)" + message.Values[0]?.ToString();
          }
          else
          {
            message.MsgString = "87(" + preset.ToString() + ";" + pReSector.ToString() + ";0)" + message.Values[0]?.ToString();
          }
          
          message.Description = "Save data of preset " + preset.ToString() + " (Sector " + pReSector.ToString() + ")";
          break;
        // Firmware
        case Message.MessageType.saveFirmwareMicrocontroller:
          var ufSectorMicro = (int)message.Parameters[0];
          // Firmware data for one sector is sent as the value's ToString after "97(sector)".
          message.MsgString = "97(" + ufSectorMicro.ToString() + ")" + message.Values[0]?.ToString();
          message.Description = "Save firmware of uC (Sector: " + ufSectorMicro.ToString() + ")";
          break;
        case Message.MessageType.updateFirmwareMicrocontroller:
          int numBytes = (int)message.Parameters[0];
          ushort readCrcMicro = (ushort)message.Parameters[1];
          // Parameters[1] must be a boxed ushort. The CRC is sent in decimal but logged as four
          // hex digits, so 4660 is sent as "4660" and shown as "1234".
          message.MsgString = "98(" + numBytes.ToString() + ";" + readCrcMicro.ToString() + ")1";
          message.Description = "Update firmware of uC (Size: " + numBytes.ToString() + " bytes, CRC: " + readCrcMicro.ToString("X4") + ")";
          break;
        case Message.MessageType.firmwareUpdateNumBytes:
          int numberOfBytes = (int)message.Parameters[0];
          var str = "";
          int counter = 0;
          // All values are joined with ';' and their count goes in the parentheses, so {10, 20,
          // 30} give "99(3)10;20;30"; a null entry contributes an empty field.
          foreach (var item in message.Values)
          {
            str += item?.ToString();
            if (counter != message.Values.Length - 1)
              str += ";";
            counter++;
          }
          message.MsgString = "99(" + message.Values.Length.ToString() + ")" + str;
          message.Description = "DSP firmware update - save Part 1";
          break;
        case Message.MessageType.firmwareUpdate:
          var ufSector = (int)message.Parameters[0];
          var firmwareString = (string)message.Values[0];
          // Number 100, with the sector in parentheses and the data as text.
          message.MsgString = "100(" + ufSector.ToString() + ")" + message.Values[0]?.ToString();
          message.Description = "DSP firmware update - save sector " + ufSector.ToString() + " of Part 2";
          break;
        case Message.MessageType.firmwareUpdateFinished:
          // The version is followed by a fixed ";1".
          message.MsgString = "101(0)" + message.Values[0]?.ToString() + ";1";
          message.Description = "DSP firmware update finished (version " + message.Values[0]?.ToString() + ")";
          break;
        // Standby
        case Message.MessageType.setStandbyMode:
          bool isActive3 = (bool)message.Parameters[0];
          int isActiveInt = isActive3 ? 1 : 0;
          int minutes = (int)message.Values[0];
          double level = (double)message.Values[1];
          // For example, active, 300 minutes and -80.5 dB give "103(1)300;-80.5"; the invariant
          // culture keeps the dot.
          message.MsgString = "103(" + isActiveInt.ToString() + ")" + minutes.ToString() + ";" + Convert.ToString(level, CultureInfo.InvariantCulture);
          if (Convert.ToBoolean(isActiveInt))
            message.Description = "Standby mode on, sleep timer is " + minutes.ToString() + " min at " + level.ToString() + " dB";
          else
            message.Description = "Standby mode off";
          break;
        case Message.MessageType.requestStandbyModeSettings:
          message.MsgString = "104(1)1";
          message.Description = "Request sleep timer settings";
          break;
        // GPIO & HB
        case Message.MessageType.setGPIOMode:
          int gpioModeNumber = (int)message.Parameters[0];
          message.MsgString = "108(1)" + gpioModeNumber.ToString();
          // Mode 1 is logged as preset-only; every other number is logged as simple mode.
          switch (gpioModeNumber)
          {
            case 1:
              message.Description = "GPIO set to preset only mode";
              break;
            default:
              message.Description = "GPIO set to simple mode";
              break;
          }
          break;
        case Message.MessageType.requestGPIOModeSettings:
          message.MsgString = "109(1)1";
          message.Description = "Request GPIO mode settings";
          break;
        // Network
        case Message.MessageType.changeFullNetworkSettings:
          var mac = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[0]);
          var macWithColons = String.Join(":", TypeConvertions.SplitInParts(TypeConvertions.ByteArrayToStringOther((byte[])message.Values[0]), 2));
          var ipAddress = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[1]);
          var ipAddressWithDots = String.Join(".", (byte[])message.Values[1]);
          var gwAddress = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[2]);
          var gwAddressWithDots = String.Join(".", (byte[])message.Values[2]);
          var snMask = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[3]);
          var snMaskWithDots = String.Join(".", (byte[])message.Values[3]);
          var dns = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[4]);
          var dnsWithDots = String.Join(".", (byte[])message.Values[4]);
          // The DHCP flag from Parameters[0] goes in the parentheses as 1 or 0; with DHCP on, the
          // description leaves out the static addresses.
          int isDHCPActive = Convert.ToInt16((bool)message.Parameters[0]);
          message.MsgString = "111(" + isDHCPActive.ToString() + ")" + mac + ";" + ipAddress + ";" + gwAddress + ";" + snMask + ";" + dns;
          if (Convert.ToBoolean(isDHCPActive))
            message.Description = "Device network settings changed - DHCP: On, Mac Address: " + macWithColons + " DNS: " + dnsWithDots;
          else
            message.Description = "Device network settings changed - Static IP Address: " + ipAddressWithDots + ", Gateway Address: " + gwAddressWithDots + ", Subnet Mask: " + snMaskWithDots + ", DNS: " + dnsWithDots + ", MAC Address: " + macWithColons;
          break;
        case Message.MessageType.requestNetworkSettings:
          message.MsgString = "112(1)1";
          message.Description = "Request network settings";
          break;
        case Message.MessageType.changeMACSettings:
          mac = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[0]);
          macWithColons = String.Join(":", TypeConvertions.SplitInParts(TypeConvertions.ByteArrayToStringOther((byte[])message.Values[0]), 2));
          // Only the MAC is sent, under number 211.
          message.MsgString = "211(1)" + mac;
          message.Description = "Device MAC address changed: " + macWithColons;
          break;
        case Message.MessageType.changePartialNetworkSettings:
          ipAddress = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[0]);
          ipAddressWithDots = String.Join(".", (byte[])message.Values[0]);
          gwAddress = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[1]);
          gwAddressWithDots = String.Join(".", (byte[])message.Values[1]);
          snMask = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[2]);
          snMaskWithDots = String.Join(".", (byte[])message.Values[2]);
          dns = TypeConvertions.ByteArrayToStringOther((byte[])message.Values[3]);
          dnsWithDots = String.Join(".", (byte[])message.Values[3]);
          isDHCPActive = Convert.ToInt16((bool)message.Parameters[0]);
          // Like message 111 but without the MAC: number 212, with each value index shifted down
          // by one.
          message.MsgString = "212(" + isDHCPActive.ToString() + ")" + ipAddress + ";" + gwAddress + ";" + snMask + ";" + dns;
          if (Convert.ToBoolean(isDHCPActive))
            message.Description = "Device network settings changed - DHCP: On, DNS: " + dnsWithDots;
          else
            message.Description = "Device network settings changed - Static IP Address: " + ipAddressWithDots + ", Gateway Address: " + gwAddressWithDots + ", Subnet Mask: " + snMaskWithDots + ", DNS: " + dnsWithDots;
          break;
        // AutoPowerOnMode
        case Message.MessageType.setAutoPowerOnMode:
          var mode1 = (bool)message.Parameters[0];
          // Number 114, with 1 for on or 0 for off.
          var mode2 = mode1 ? 1 : 0;
          message.MsgString = "114(1)" + mode2.ToString();
          if (Convert.ToBoolean(mode2))
            message.Description = "AutoPowerOn set to on";
          else
            message.Description = "AutoPowerOn set to off";
          break;
        case Message.MessageType.requestAutoPowerOnModeSettings:
          message.MsgString = "115(1)1";
          message.Description = "Request AutoPowerOn mode settings";
          break;
        //Preset
        case Message.MessageType.requestPresetInfo:
          var index = (int)message.Parameters[0];
          message.MsgString = "120(" + index.ToString() + ")1";
          message.Description = "Request preset info from number " + index.ToString();
          break;
        case Message.MessageType.changeTwoOhmMode:
          outputIndex = (int)message.Parameters[0];
          bool twoOhmModeActive = (bool)message.Values[0];
          var twoOhmModeInt = twoOhmModeActive ? 1 : 0;
          // Output index in parentheses, then 1 or 0 for the 2 Ω mode.
          message.MsgString = "122(" + outputIndex.ToString() + ")" + twoOhmModeInt.ToString();
          if ((bool)message.Values[0])
            message.Description = "2Ω Mode of output " + outputIndex.ToString() + " on";
          else
            message.Description = "2Ω Mode of output " + outputIndex.ToString() + " off";
          break;
        case Message.MessageType.setPresetNumber:
          var numberOfPreset = (int)message.Parameters[0];
          message.MsgString = "205(" + numberOfPreset.ToString() + ")1";
          message.Description = "Preset number changed to: " + numberOfPreset.ToString();
          break;
        default:
          // Types not listed here are encoded by the derived device.
          CreateSpecificMessageString(message);
          break;
      }
      // The message number is the text before the first '(', so "14(2)1" gives 14. For a string
      // without '(', IndexOf returns -1 and Substring throws.
      message.Number = Convert.ToInt32(message.MsgString.Substring(0, message.MsgString.IndexOf('(')));

    }

    public abstract ObservableCollection<Output> GetOutputs();
    public abstract ObservableCollection<Input> GetInputs();

    public abstract void ParseMessage(string msg);
    /// <summary>
    /// Waits until the message answer ist received. The maximum waiting time is determined by the timout of the communicator.
    /// </summary>
    public void WaitForAnswer(int messageNumber, int offset)
    {
      // Returns without reading when there is no communicator or sending is switched off, so demo
      // devices never block here.
      if (communicator == null || !SendMessagesActivated)
      {
        return;
      }

      // A single Receive call; how long it blocks is decided by the communicator.
      var buffer = communicator.Receive();

      if (offset != -1)
        Console.WriteLine("WaitForAnswer(" + messageNumber.ToString() + ")" + offset.ToString() + ": " + buffer);
      else
        Console.WriteLine("WaitForAnswer(" + messageNumber.ToString() + "): " + buffer);

      try
      {
        // One receive can hold several replies, each ending in "+#\r\n". Empty items left by a
        // trailing terminator are dropped.
        string[] allMessages = buffer.Split(new string[] { "+#\r\n" }, StringSplitOptions.RemoveEmptyEntries); // Use termination string for buffer splitting

        // Splitting a reply on both brackets gives the number, the bracket content and the value
        // part; for example, "6(15)0" gives "6", "15" and "0".
        foreach (var item in allMessages)
        {
          string[] msg = item.Split('(', ')');
          if (msg[0] == string.Empty)
            msg[0] = "6"; // If no message number was delivered it has to be ACK or NACK
          var messageNumber1 = Convert.ToInt32(msg[0]);
          int messageNumber2, mesOffset;

          // Only ACK/NACK replies are inspected; replies with any other number pass without
          // checks.
          if (messageNumber1 == 6) //ACK or NACK
          {
            string messageBuffer = msg[1];
            string acknack = msg[2];
            string[] number = messageBuffer.Split(';');
            string[] an = acknack.Split(';');
            messageNumber2 = Convert.ToInt32(number[0]);
            // The first field of the bracket content is the acknowledged message number, and the
            // first field of the value part is its offset.
            mesOffset = Convert.ToInt32(an[0]); //Offset
            // The match is enforced only on firmware at or above FirmwareVersionWithoutACK and
            // when the caller passed an offset. sendMessage uses the overload with -1, so its
            // replies are only logged.
            if (firmwareVersion >= MessageHelper.FirmwareVersionWithoutACK && offset != -1)
            {
              if (messageNumber1 != 6 || (messageNumber2 != messageNumber || mesOffset != offset)) //wrong messsage number
              {
                throw new Exception(Resources.SendingOrExecutingMessageFailed);
              }
              if (messageNumber1 != 6 || messageNumber2 != messageNumber) //wrong messsage number
              {
                throw new Exception(Resources.SendingOrExecutingMessageFailed);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Mismatches and unparseable replies, such as a non-numeric number field, end up here and
        // are shown as a snackbar instead of reaching the caller.
        mainViewModel.snackbarMessage(ex);
      }
    }

    public void WaitForAnswer(int messageNumber)
    {
      // -1 means no offset: the reply is logged without one and not compared.
      WaitForAnswer(messageNumber, -1);
    }

    /// <summary>
    /// Sends a status message to the device.
    /// </summary>
    /// <param name="msg">The message object that should be send.</param>
    /// <param name="waitForAnswer">If answer should be waited for. In this case, messages can't be written until answer is sent back or timeout exception is thrown</param>
    public void sendMessage(Message msg, bool waitForAnswer)
    {
      // With sending switched off, the message is neither encoded nor logged.
      if (!SendMessagesActivated)
        return;

      this.CreateMessageString(msg);

      // The "+#\r\n" terminator is added for firmware at or above
      // FirmwareVersionWithoutTerminationString and for InitialFirmwareVersion.
      if (firmwareVersion >= MessageHelper.FirmwareVersionWithoutTerminationString || firmwareVersion == MessageHelper.InitialFirmwareVersion)
        msg.MsgString += "+#\r\n";

      if (communicator != null) // Demo
      {
        try
        {
          // Receive handling is switched off with SetReceiveHandler(false) before sending; the
          // finally block switches it back on only after a waited send.
          this.Communicator.SetReceiveHandler(false);
          this.communicator.Send(msg.MsgString);
          msg.Status = Message.MessageStatus.sent;
          if (waitForAnswer)
          {
            WaitForAnswer(msg.Number);
          }
        }
        catch (Exception ex)
        {
          // A failed send is shown in a message box, marked as error, and the exception text is
          // appended to the logged string; the caller does not see the exception.
          MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
          msg.Status = Message.MessageStatus.error;
          msg.MsgString += " (" + ex + ")";
          Console.WriteLine(ex.Message);
          Console.WriteLine(ex.StackTrace);
        }
        finally
        {
          // Without waiting, the caller reads the reply itself, so the handler stays off.
          if (waitForAnswer)
            this.Communicator.SetReceiveHandler(true);
        }
      }
      else
      {
        // Without a communicator, the message is only logged as if it had been sent.
        msg.Status = Message.MessageStatus.sent; // For demo
      }

      // The terminator is removed again so the log and the status bar show the bare string.
      if (msg.MsgString.EndsWith("+#\r\n"))
      {
        msg.MsgString = msg.MsgString.TrimEnd("+#\r\n");
      }

      // The log is updated on the captured dispatcher. Once more than 1000 entries are held, the
      // oldest is dropped before adding, so the list stays at most at 1001 entries; the newest
      // entry becomes SelectedMessage.
      Dispatcher.Invoke(() =>
      {
        if (Messages.Count > 1000)
          Messages.RemoveAt(0);
        Messages.Add(msg);
        SelectedMessage = Messages[Messages.Count - 1];
      });

      // Admin mode shows the raw wire string; otherwise the description is shown.
      mainViewModel.StatusBarText = mainViewModel.AdminMode ? msg.MsgString : msg.Description;
    }

    public void sendMessage(Message msg)
    {
      // Firmware at or above FirmwareVersionWithoutACK waits for a reply; older firmware sends
      // without reading one.
      if (firmwareVersion >= MessageHelper.FirmwareVersionWithoutACK)
        sendMessage(msg, true);
      else
        sendMessage(msg, false);
    }

    /// <summary>
    /// Chooses the reader from the type of the device currently open in mainViewModel, not from the
    /// XML. Anything other than a MultiDevice, including no device at all, goes to BeamDevice.
    /// </summary>
    public static Device readFromDocument(string name, MainViewModel mainViewModel, XmlReader reader)
    {
      // Is a multi or a beam device
      if (mainViewModel.CurrentDevice is MultiDevice)
        return MultiDevice.readFromDocument(name, mainViewModel, reader);
      else
        return BeamDevice.readFromDocument(name, mainViewModel, reader);
    }

    public abstract void WriteToDocument(XmlWriter writer);

    public void refreshAxis()
    {
      // Titles are read again from Resources, and both plots are redrawn without recomputing their
      // data.
      frequencyAxis.Title = Resources.FrequencyWithUnit;
      magnitudeAxis.Title = Resources.MagnitudeWithUnit;
      frequencyAxis2.Title = Resources.FrequencyWithUnit;
      magnitudeAxis2.Title = Resources.MagnitudeWithUnit;

      plotModelInputMagnitude.InvalidatePlot(false);
      plotModelOutputMagnitude.InvalidatePlot(false);
    }

    public abstract void RefreshPlotModelColors();

    public abstract void updateConnectionStatus();

    public void updateConnectionStatus(DateTime modificationDate)
    {
      // A master is always offline. Otherwise the device is in sync when the given modification
      // date is not later than saveDate, so equal dates count as sync.
      if (status == StatusType.master)
        this.ConnectionStatus = ConnectionStatus.offline;
      else
        this.ConnectionStatus = modificationDate <= saveDate ? ConnectionStatus.sync : ConnectionStatus.notSync;
    }

    public void UpdateInputPlot()
    {
      // Each input's series is found by its position in currentPreset.Inputs. IndexOf returns the
      // first match, so the same input object listed twice would share one series.
      foreach (Input input in currentPreset.Inputs)
      {
        var lineSeries = listOfInputSeries.ElementAt(currentPreset.Inputs.IndexOf(input));
        // Hidden series keep their old points and are skipped.
        if (!input.PlotActivated)
        {
          lineSeries.IsVisible = false;
          continue;
        }

        lineSeries.IsVisible = true;
        for (var j = 0; j < mainViewModel.FrequencyBinCount; j++)
        {
          // Bin j lies at lower boundary × resolution^j; with 20 Hz and 1.01, bin 100 is about 20
          // × 2.705 ≈ 54.1 Hz.
          var x = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, j);
          // IIR and FIR magnitudes are multiplied on a linear scale; both point arrays need at
          // least FrequencyBinCount entries.
          var magnitude = input.Equalizer.IirTransferFunctionPoints[j].Magnitude * input.Equalizer.FirTransferFunctionPoints[j].Magnitude; // Total magnitude response of all filters
          // The product is converted to dB and shifted by the input level: 0.5 with level 3 plots
          // at about -6.02 + 3 = -3.02 dB. A zero magnitude gives negative infinity.
          lineSeries.Points[j] = new OxyPlot.DataPoint(x, 20 * Math.Log10(magnitude) + input.Level);
        }
      }
      // The redraw is queued on the application dispatcher; the method does not wait for it.
      Application.Current.Dispatcher.InvokeAsync(() => plotModelInputMagnitude.InvalidatePlot(false));
    }

    public void UpdateOutputPlotSeries()
    {
      // Same procedure for the outputs, with series matched by position in GetOutputs().
      var outputs = this.GetOutputs();
      foreach (Output output in outputs)
      {
        var lineSeries = listOfOutputSeries.ElementAt(outputs.IndexOf(output));
        if (!output.PlotActivated)
        {
          lineSeries.IsVisible = false;
          continue;
        }

        lineSeries.IsVisible = true;
        for (var j = 0; j < mainViewModel.FrequencyBinCount; j++)
        {
          var x = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, j);
          var magnitude = output.Equalizer.IirTransferFunctionPoints[j].Magnitude * output.Equalizer.FirTransferFunctionPoints[j].Magnitude;
          lineSeries.Points[j] = new OxyPlot.DataPoint(x, 20 * Math.Log10(magnitude) + output.Level);
        }
      }
      Application.Current.Dispatcher.InvokeAsync(() => plotModelOutputMagnitude.InvalidatePlot(false));
    }

    // Generalized functions for creating transfer functions
    // The delegates are defined as following:
    // Func<F A, R> where F = f(x)
    // magnitude = 20 * Log10(A * F(x)) => L = |A * F|_dB = |A|_dB + |F|_dB
    public void UpdateMagnitudeSeries(DataPointSeries series, Func<double, int, double> magnitude)
    {
      // Go through all frequencies
      for (int i = 0; i < mainViewModel.FrequencyBinCount; i++)
      {
        // The delegate receives the frequency and the bin index and returns a linear magnitude; 2
        // becomes about 6.02 dB and 1 becomes 0 dB.
        double f = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, i);
        series.Points[i] = new DataPoint(f, 20 * Math.Log10(magnitude(f, i)));
      }
    }
    /// <summary>
    /// Fills a phase series in degrees, removing the FIR delay and unwrapping according to the flag
    /// and the equalizer's settings.
    /// </summary>
    public void UpdatePhaseSeries(DataPointSeries series, Func<double, int, double> phase, bool removeExcessDelay, Equalizer equalizer)
    {
      // Calulate phase
      double[] y = new double[mainViewModel.FrequencyBinCount];
      for (int i = 0; i < mainViewModel.FrequencyBinCount; i++)
      {
        double f = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, i);
        // The delegate returns radians, which are converted to degrees here.
        double yvalue = Angles.radianToDegree(phase(f, i));

        // DELAY for linear phase coefficients
        if ((!equalizer.FIRBypassed & removeExcessDelay) && !equalizer.AreCoefficientsShifted)
        {
          // The delay of deltaTau is removed only when FIR is active, removal is requested and the
          // coefficients are not already shifted. With 1024 taps at 48000 Hz, the shift at 100 Hz
          // is 360 × 100 × 0.01067 ≈ 384°, so a zero phase becomes -384° and the loops fold it to
          // -24°.
          yvalue -= 360 * f * deltaTau;
          while (yvalue > 180)
            yvalue -= 360;
          while (yvalue < -180)
            yvalue += 360;
        }

        // wrap from -180 to 180
        while (yvalue > 180)
          yvalue -= 360;
        // Folds every value into -180..180; for example, 200° becomes -160° and -190° becomes
        // 170°.
        while (yvalue < -180)
          yvalue += 360;

        y[i] = yvalue;
      }

      // Unwrap phase
      if (equalizer.IsPhaseUnwrapped)
      {
        // Unwrapping runs over the whole array after every bin has been folded into -180..180.
        y = unwrapPhaseDegree(y);
      }

      // Create points
      for (int i = 0; i < mainViewModel.FrequencyBinCount; i++)
      {
        double f = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, i);
        series.Points[i] = new DataPoint(f, y[i]);
      }
    }
    /// <summary>
    /// Plain overload: converts to degrees and wraps only, without delay removal or unwrapping.
    /// </summary>
    public void UpdatePhaseSeries(DataPointSeries series, Func<double, int, double> phase)
    {
      // Calculate phase
      for (int i = 0; i < mainViewModel.FrequencyBinCount; i++)
      {
        double f = mainViewModel.FrequencyLowerBoundary * Math.Pow(mainViewModel.FrequencyResolution, i);
        double yvalue = Angles.radianToDegree(phase(f, i));

        // wrap from -180 to 180
        while (yvalue > 180)
          yvalue -= 360;
        while (yvalue < -180)
          yvalue += 360;

        // Add point to series
        series.Points[i] = new DataPoint(f, yvalue);
      }
    }
    /// <summary>
    /// Adds multiples of 360° so that neighbouring values differ by less than 180°: each step is
    /// folded into -180..180, and the differences between folded and real steps are summed into a
    /// running correction. Modifies and returns the passed array; it needs at least one element,
    /// because phaseCorrection[0] is always written.
    /// </summary>
    private double[] unwrapPhaseDegree(double[] p)
    {
      int n = p.Length;

      double[] diffPdeg = new double[n];
      double[] dp0p360deg = new double[n];
      double[] corrIndicator = new double[n];
      double[] phaseCorrection = new double[n];
      double IgnoreJumpBelow = 180.0;

      // calculate difference
      for (int i = 0; i < n - 1; i++)
      {
        diffPdeg[i] = p[i + 1] - p[i];
      }

      for (int i = 0; i < n - 1; i++)
      {
        // Folds each step into -180..180 before the tie rule; for example, -340 becomes 20.
        dp0p360deg[i] = diffPdeg[i] + 180 - Math.Floor((diffPdeg[i] + 180) / 360) * 360 - 180;
      }

      for (int i = 0; i < n - 1; i++)
      {
        // A positive step of exactly 180 would fold to -180; it is kept at +180 so the upward
        // half-turn is not flipped.
        if ((dp0p360deg[i] == -180.0) && (diffPdeg[i] > 0))
          dp0p360deg[i] = 180.0;
      }

      for (int i = 0; i < n - 1; i++)
      {
        // The correction is the folded step minus the real step: 20 - (-340) = 360.
        corrIndicator[i] = dp0p360deg[i] - diffPdeg[i];
      }

      for (int i = 0; i < n - 1; i++)
      {
        // Steps smaller than 180° are left untouched.
        if (Math.Abs(diffPdeg[i]) < IgnoreJumpBelow)
          corrIndicator[i] = 0;
      }

      phaseCorrection[0] = corrIndicator[0];
      // A running sum, so every later sample receives all corrections made before it.
      for (int i = 1; i < n - 1; i++)
      {
        phaseCorrection[i] = phaseCorrection[i - 1] + corrIndicator[i];
      }

      for (int i = 1; i < n; i++)
      {
        // Correction i-1 belongs to the step from p[i-1] to p[i]; with p = {170, -170}, the
        // correction 360 turns -170 into 190.
        p[i] = p[i] + phaseCorrection[i - 1];
      }

      return p;
    }
    #endregion
  }
}
