/*
 * Loads a .output XML file into one output of the device. After the dialog, the version
 * instruction is checked before anything is sent. The LED timer is then switched off, and the
 * output is parsed with sending disabled on its parent and loaded. Its Path and equalizer
 * CoefficientPath are set from the file name. Failures show a warning, and the finally block
 * switches the LED timer back on.
 */
using System;
using System.Windows.Input;
using LandeBex.ViewModels;
using LandeBex.Models;
using Microsoft.Win32;
using LandeBex.Properties;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadOutputCommand : ICommand
  {
    private Output currentOutput;
    private OutputControlViewModel outputControlViewModel;

    public LoadOutputCommand( Output currentOutput, OutputControlViewModel outputControlViewModel )
    {
      this.currentOutput = currentOutput;
      this.outputControlViewModel = outputControlViewModel;
    }
    public bool CanExecute( object parameter )
    {
      return this.currentOutput != null;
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
        DefaultExt = ".output",
        Filter = "Output (.output)|*.output"
      };

      bool? success = openFileDialog.ShowDialog();
      if (success == false)
        return;

      Device device = this.outputControlViewModel.MainViewModel.CurrentDevice;            //muss hier in dieser Zeile getan werden, da es sonst zu einem Fehler kommt, sobald der Output und die 
                                                                                          //Presets auf mehreren Tabs sind und ein anderer Output oder Preset als der Subwooferoutput ausgewählt ist
      try
      {
        using (XmlReader Reader = XmlReader.Create(openFileDialog.FileName))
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

          // The LED timer is switched off only after the version check, so a rejected file
          // produces just the LED-on message in finally.
          Message msg = new Message(Message.MessageType.controlLEDTimer, false);
          device.sendMessage(msg);

          this.outputControlViewModel.Output.Parent.SetSendMessagesActivated( false );
          // Parsing takes the edited output's Number and Parent, so the result is built for this
          // slot.
          Output output = Output.readFromDocument( this.outputControlViewModel.Output.Number, this.outputControlViewModel.Output.Parent, Reader );
          this.outputControlViewModel.Output.Parent.SetSendMessagesActivated( true );

          this.outputControlViewModel.Output.Load( output, true, true );
          // Both names are the file's base name without folder or extension; for example,
          // D:\presets\Sub.output gives Sub.
          this.outputControlViewModel.Output.Path = System.IO.Path.GetFileNameWithoutExtension( openFileDialog.FileName );
          this.outputControlViewModel.Output.Equalizer.CoefficientPath = System.IO.Path.GetFileNameWithoutExtension(openFileDialog.FileName);

          msg = new Message(Message.MessageType.controlLEDTimer, true);
          device.sendMessage(msg);

          this.outputControlViewModel.MainViewModel.snackbarMessage(Resources.LoadingSuccessful);
        }
      }
      catch (Exception error)
      {
        // Apart from a version mismatch, every failure shows the generic ErrorLoadOutput text,
        // including an unreadable file or a missing Version instruction.
        if (error.Message == Resources.FileVersionDoesNotMatch)
          this.outputControlViewModel.MainViewModel.snackbarMessage( Resources.FileVersionDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        else
          this.outputControlViewModel.MainViewModel.snackbarMessage( Resources.ErrorLoadOutput, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        // Sending is restored here because parsing may have failed while the parent had it
        // switched off.
        device.SendMessagesActivated = true;
      }
      finally
      {
        // On success the LED-on message is sent twice, once inside the using block and once here.
        Message msg = new Message( Message.MessageType.controlLEDTimer, true );
        device.sendMessage( msg );
      }
    }
  }
}
