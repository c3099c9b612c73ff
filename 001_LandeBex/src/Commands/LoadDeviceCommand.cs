/*
 * Restores a whole device from a .device XML file, or from the data sheet's factory presets path,
 * and sends it to the hardware. Execute picks the target device and flags, marks the device busy,
 * then runs overwriteDevice on a worker thread. There the file version is checked, a new Device is
 * parsed and loaded into the current one, and Send is called with progress reporting. The fields
 * carry these values from Execute into overwriteDevice.
 */
using LandeBex.Enums;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadDeviceCommand : ICommand
  {
    private MainViewModel mainViewModel;
    private Device currentDevice;
    private bool loadFactoryPresetsToUserPresets;
    private bool runningFirmwareUpdateSequence;

    private string fileName;

    public LoadDeviceCommand( MainViewModel mainViewModel )
    {
      this.mainViewModel = mainViewModel;
    }

    public bool CanExecute( object parameter )
    {
      return this.mainViewModel.CurrentDevice != null && !this.mainViewModel.CurrentDevice.IsBusy;
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    /// <summary>
    /// parameter is either null (current device, file dialog, normal mode) or an array of exactly
    /// three items: the Device, whether to load the factory presets path without a dialog, and
    /// whether this runs inside a firmware update sequence.
    /// </summary>
    public async Task Execute(object[] parameter)
    {
      try
      {
        if (parameter == null)
        {
          this.currentDevice = this.mainViewModel.CurrentDevice;
          this.loadFactoryPresetsToUserPresets = false;
          this.runningFirmwareUpdateSequence = false;
        }
        else
        {
          this.currentDevice = parameter[ 0 ] as Device;
          this.loadFactoryPresetsToUserPresets = Convert.ToBoolean( parameter[1] );
          this.runningFirmwareUpdateSequence = Convert.ToBoolean( parameter[2] );
        }
        this.currentDevice.IsBusy = true;

        if (this.loadFactoryPresetsToUserPresets)
        {
          this.fileName = this.currentDevice.DataSheet.FactoryPresetsPath;
        }
        else
        {
          OpenFileDialog openFileDialog = new OpenFileDialog { DefaultExt = ".device", Filter = "Device (.device)|*.device" };
          var result = openFileDialog.ShowDialog();

          if (result == false)
          {
            this.mainViewModel.snackbarMessage( Resources.Abort, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Info );
            this.currentDevice.IsBusy = false;
            return;
          }

          this.fileName = openFileDialog.FileName;
        }

        this.currentDevice.ProgressIsIndeterminate = true;
        this.currentDevice.createAndShowProgressView( 2 );
        await Task.Run( () => overwriteDevice( this.runningFirmwareUpdateSequence ) );
        if (!this.currentDevice.FirmwareUpdateNotFinished)
          this.mainViewModel.snackbarMessage( Resources.LoadingSuccessful );
      }
      catch(Exception error)
      {
        // A failure between the off and on switches in overwriteDevice would leave sending
        // disabled, so it is restored first.
        this.currentDevice.SendMessagesActivated = true;
        // Within the total firmware update the sequence shows the error and ends.
        if (this.runningFirmwareUpdateSequence)
          throw;
        if (error.Message == Resources.FileVersionDoesNotMatch)
          this.mainViewModel.snackbarMessage( Resources.FileVersionDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        else
          this.mainViewModel.snackbarMessage( error.Message, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        // Outside a firmware sequence, overwriteDevice switched the LED timer off, so after a
        // failure it is switched back on here.
        Message msg = new Message( Message.MessageType.controlLEDTimer, true );
        this.currentDevice.sendMessage( msg );
      }
      finally
      {
        this.currentDevice.closeProgressView();
        this.currentDevice.IsBusy = false;
      }
    } // Execute()

    public void overwriteDevice(bool  runningFirmwareUpdateSequence)
    {
      if (!runningFirmwareUpdateSequence)
      {
        Message msg = new Message( Message.MessageType.controlLEDTimer, false );
        this.currentDevice.sendMessage( msg );
      }

      Device newDevice ;
      using (XmlReader Reader = XmlReader.Create( this.fileName ))
      {
        // The first node must be a processing instruction named Version with exactly the value
        // checked below. A different value throws with the FileVersionDoesNotMatch text, and any
        // other first node throws with the default message.
        Reader.Read();
        if (Reader.NodeType == XmlNodeType.ProcessingInstruction && Reader.Name == "Version")     //überprüft, ob die Datei von der richten LandeBex-Version ist. Ansonsten Fehlermeldung
        {
          if (Reader.Value != "1.1")
            throw new Exception(Resources.FileVersionDoesNotMatch);
        }
        else
          throw new Exception();
        Reader.GetAttribute("Version");

        this.currentDevice.SendMessagesActivated = false;
        newDevice = Device.readFromDocument(this.currentDevice.DataSheet.DeviceType, this.mainViewModel, Reader);
        this.currentDevice.SendMessagesActivated = true;
      }

      // Sending is switched off both while parsing and while Load copies the parsed device into
      // the current one; the transfer to the device happens in Send below.
      this.currentDevice.SendMessagesActivated = false;
      this.currentDevice.Load( newDevice );
      this.currentDevice.SendMessagesActivated = true;

      this.currentDevice.ProgressIsIndeterminate = false;
      // The Progress<int> is created on the worker thread, which has no synchronization context,
      // so its callbacks run on the thread pool and each one writes the reported value to
      // Device.Progress.
      var progress = new Progress<int>(value => this.currentDevice.Progress = value);
      this.currentDevice.Send( progress );

      if (!runningFirmwareUpdateSequence)
      {
        // Outside a firmware sequence, the device is told to load the current preset number, that
        // preset is synchronized and the connection is marked online_saved before the LED timer
        // goes back on.
        Message msg = new Message( Message.MessageType.loadPreset, this.currentDevice.CurrentPreset.Number, 1 );
        this.currentDevice.sendMessage( msg );
        this.currentDevice.SynchronizePreset( this.currentDevice.CurrentPreset );
        this.currentDevice.ConnectionStatus = ConnectionStatus.online_saved;
        msg = new Message( Message.MessageType.controlLEDTimer, true );
        this.currentDevice.sendMessage( msg );
      }
    }

    /// <summary>
    /// The ICommand entry always passes null, so UI invocations always use the current device, the
    /// file dialog and the non-firmware path.
    /// </summary>
    void ICommand.Execute( object parameter ) { this.Execute( null ); }
  }
}
