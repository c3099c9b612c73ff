/*
 * Loads one preset from a .preset XML file into the current preset of a device, with separate
 * paths for MultiDevice and BeamDevice. Execute resolves the device, marks it busy, and shows the
 * file dialog and the progress view. The work then runs on a worker thread: LED timer off, version
 * check, parse with sending off, Load, modification date refresh and, for beam devices, plot
 * updates, with progress reported along the way. The finally block clears the busy flag, closes
 * the progress view and re-enables sending.
 */
using LandeBex.Enums;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadPresetCommand : ICommand
  {
    private Setup setup;
    private MainViewModel mainViewModel;
    /// <summary>
    /// This field is set at the start of each Execute and is read from the worker thread and from
    /// finally.
    /// </summary>
    private Device device;

    public LoadPresetCommand( Setup setup, MainViewModel mainViewModel )
    {
      this.setup = setup;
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
    /// Because this is async void, callers cannot await the load, and errors are handled inside
    /// rather than passed back.
    /// </summary>
    public async void Execute( object parameter )
    {
      try
      {
        // A null parameter selects the current device; otherwise the parameter is expected to be a
        // Device.
        if (parameter == null)
          this.device = this.mainViewModel.CurrentDevice;
        else
          this.device = parameter as Device;

        this.device.IsBusy = true;
        OpenFileDialog openFileDialog = new OpenFileDialog { DefaultExt = ".preset", Filter = "Preset|*.preset" };
        var result = openFileDialog.ShowDialog();

        // Cancelling returns before the progress view is created, but finally below still runs.
        if (result == false)
        {
          this.mainViewModel.snackbarMessage( Resources.Abort, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Info );
          this.device.IsBusy = false;
          return;
        }

        var filename = openFileDialog.FileName;

        this.device.ProgressIsIndeterminate = true;
        this.device.createAndShowProgressView( 8 );

        // The inner try/catch reports load errors itself, so the await completes normally and the
        // outer catch sees only failures outside the worker body.
        await Task.Run( ( ) =>
        {
          try
          {
            Message msg = new Message( Message.MessageType.controlLEDTimer, false );
            this.device.sendMessage( msg );

            // The modification date refresh stays off during Load and is switched on just before
            // the explicit RefreshModificationDate call.
            this.device.RefreshModificationDateActivated = false;
            this.device.ProgressIsIndeterminate = false;
            this.device.Progress = 0;

            // Any device that is not a MultiDevice takes the beam branch.
            if (this.device is MultiDevice)
            {
              var multiDevice = this.device as MultiDevice;

              MultiPreset preset;
              using (XmlReader Reader = XmlReader.Create(filename))
              {

                Reader.Read();
                if (Reader.NodeType == XmlNodeType.ProcessingInstruction && Reader.Name == "Version")     //überprüft, ob die Datei von der richten LandeBex-Version ist. Ansonsten Fehlermeldung
                {
                  if (Reader.Value != "1.1")
                    throw new Exception(Resources.FileVersionDoesNotMatch);
                }
                else
                  throw new Exception();

                Reader.GetAttribute("Version");

                multiDevice.SendMessagesActivated = false;
                // The preset is parsed under the current preset's number, so it replaces that
                // slot.
                preset = MultiPreset.readFromDocument( multiDevice.CurrentPreset.Number, multiDevice, Reader );
                multiDevice.SendMessagesActivated = true;
              }

              // Progress for a multi device runs 0, then 20 after parsing, 80 after Load and 100
              // after the date refresh.
              this.device.Progress = 20;

              multiDevice.CurrentPreset.Load( preset, true );

              this.device.Progress = 80;
              multiDevice.RefreshModificationDateActivated = true;
              multiDevice.CurrentPreset.RefreshModificationDate( );

              this.device.Progress = 100;
            }
            else
            {
              var beamDevice = this.device as BeamDevice;

              BeamPreset preset;
              using (XmlReader Reader = XmlReader.Create( filename ))
              {

                Reader.Read();
                if (Reader.NodeType == XmlNodeType.ProcessingInstruction && Reader.Name == "Version")     //überprüft, ob die Datei von der richten LandeBex-Version ist. Ansonsten Fehlermeldung
                {
                  if (Reader.Value != "1.1")
                    throw new Exception(Resources.FileVersionDoesNotMatch);
                }
                else
                  throw new Exception();

                Reader.GetAttribute("Version");

                beamDevice.SendMessagesActivated = false;
                preset = BeamPreset.readFromDocument(beamDevice.CurrentPreset.Number, beamDevice, Reader);
                beamDevice.SendMessagesActivated = true;
              }

              // Beam progress runs 0, 20, 70, 80, 90 and 100: through parse, Load and date
              // refresh, then the three plot updates.
              this.device.Progress = 20;

              beamDevice.CurrentPreset.Load( preset, true );

              this.device.Progress = 70;
              beamDevice.RefreshModificationDateActivated = true;
              beamDevice.CurrentPreset.RefreshModificationDate( );
              // updatePlotsAsync is not awaited; the input and output plot updates follow straight
              // after it.
              beamDevice.updatePlotsAsync( );

              this.device.Progress = 80;
              beamDevice.UpdateInputPlot( );

              this.device.Progress = 90;
              beamDevice.UpdateOutputPlotSeries( );

              this.device.Progress = 100;
            }

            msg = new Message( Message.MessageType.controlLEDTimer, true );
            this.device.sendMessage( msg );
            this.mainViewModel.snackbarMessage( Resources.PresetSuccessfullyLoaded, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default );
          }
          catch(Exception error)
          {
            // Errors are told apart by their message text. Device type and version mismatches get
            // their own warnings, and anything else shows ErrorLoadPreset followed by the
            // exception's full ToString text in parentheses.
            if (error.Message == Resources.DeviceTypeDoesNotMatch)
              this.mainViewModel.snackbarMessage( Resources.DeviceTypeDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
            else if (error.Message == Resources.FileVersionDoesNotMatch)
              this.mainViewModel.snackbarMessage( Resources.FileVersionDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
            else
              this.mainViewModel.snackbarMessage( Resources.ErrorLoadPreset + " (" + error + ")", MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );

            this.device.SendMessagesActivated = true;
            Message msg = new Message( Message.MessageType.controlLEDTimer, true );
            this.device.sendMessage( msg );
          }
        } );
      }
      catch (Exception error)
      {
        this.mainViewModel.snackbarMessage( error );
      }
      finally
      {
        // Runs after the worker finishes and also after the cancel return.
        this.device.closeProgressView();
        this.device.IsBusy = false;
        this.device.SendMessagesActivated = true;
      }
    } // Execute()
  } //LoadPresetCommand
}
