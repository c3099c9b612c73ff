/*
 * Replaces one input's settings with those read from a .input XML file. The device is captured
 * before the try and the LED timer is switched off before the file is opened. After the version
 * instruction is checked, the input is parsed with sending disabled on its parent and loaded into
 * the view model's input. Any failure shows a warning, and the finally block switches the LED
 * timer back on.
 */
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows.Input;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadInputCommand : ICommand
  {
    private Input input;
    private InputControlViewModel inputControlViewModel;

    public LoadInputCommand( Input input, InputControlViewModel inputControlViewModel )
    {
      this.input = input;
      this.inputControlViewModel = inputControlViewModel;
    }
    public bool CanExecute( object parameter )
    {
      return this.input != null;
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute( object parameter )
    {
      OpenFileDialog openFileDialog = new OpenFileDialog
      {
        DefaultExt = ".input",
        Filter = Resources.Input + " (.input)|*.input"
      };

      bool? success = openFileDialog.ShowDialog();
      if (success == false)
        return;

      Device device = this.inputControlViewModel.MainViewModel.CurrentDevice;             //muss hier in dieser Zeile getan werden, da es sonst zu einem Fehler kommt, sobald der Input und die 
                                                                                          //Presets auf mehreren Tabs sind und ein anderer Input oder Preset als der AudioReturninput ausgewählt ist
      try
      {
        string filename = openFileDialog.FileName;
        // The LED timer goes off before the file is opened, so even a missing file or a version
        // mismatch is followed by the LED-on message in finally.
        Message msg = new Message(Message.MessageType.controlLEDTimer, false);
        device.sendMessage(msg);

        Input loadedInput;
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

          this.inputControlViewModel.Input.Parent.SetSendMessagesActivated( false );
          // readFromDocument receives the edited input's Number and Parent, so the loaded copy is
          // built for the slot it replaces.
          loadedInput = Input.readFromDocument( this.inputControlViewModel.Input.Number, this.inputControlViewModel.Input.Parent, Reader );
          this.inputControlViewModel.Input.Parent.SetSendMessagesActivated( true );
        }
        // Load runs after the reader is disposed and with sending back on.
        this.inputControlViewModel.Input.Load(loadedInput, true, true);

        msg = new Message(Message.MessageType.controlLEDTimer, true);
        device.sendMessage(msg);
        this.inputControlViewModel.MainViewModel.snackbarMessage( Resources.LoadingSuccessful );
      }
      catch (Exception error)
      {

        // Apart from a version mismatch, every failure shows the generic ErrorLoadInput text
        // rather than the exception message.
        if (error.Message == Resources.FileVersionDoesNotMatch)
          this.inputControlViewModel.MainViewModel.snackbarMessage( Resources.FileVersionDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        else
          this.inputControlViewModel.MainViewModel.snackbarMessage( Resources.ErrorLoadInput, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        // Sending on the device is restored in case the parse failed while the parent had it
        // switched off.
        device.SendMessagesActivated = true;

      }
      finally
      {
        Message msg = new Message( Message.MessageType.controlLEDTimer, true );
        device.sendMessage( msg );
      }
    }
  }
}
