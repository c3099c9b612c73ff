/*
 * Replaces one equalizer's filters with those read from a .eq XML file. After the dialog, Execute
 * checks the version instruction and asks for confirmation when FIR or IIR filters already exist.
 * It then switches the LED timer off, parses with sending disabled on the equalizer's grandparent
 * and loads the result. Finally it records the file's base name as CoefficientPath and refreshes
 * the view model's filter lists and bypass properties.
 */
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadEqualizerCommand : ICommand
  {
    private Equalizer currentEqualizer;
    private EqualizerViewModel equalizerViewModel;

    public LoadEqualizerCommand( Equalizer currentEqualizer, EqualizerViewModel equalizerViewModel )
    {
      this.currentEqualizer = currentEqualizer;
      this.equalizerViewModel = equalizerViewModel;
    }
    public bool CanExecute( object parameter )
    {
      return this.currentEqualizer != null;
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
        DefaultExt = ".eq",
        Filter = "Equalizer (.eq)|*.eq"
      };

      bool? success = openFileDialog.ShowDialog();
      var filename = openFileDialog.FileName;
      if (success == false)
        return;

      // The device is found through the equalizer's parent chain before the try, so the catch and
      // finally blocks can reach it.
      Device device = this.equalizerViewModel.Equalizer.Parent.Parent.getDevice();
      Message msg;

      try
      {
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

          if (this.currentEqualizer.FIRFilters.Count != 0 || this.currentEqualizer.IIRFilters.Count != 0)          //wenn filter vorhanden, vor überschreiben Warning
          {
            // Cancelling returns from inside the using block, but the finally block below still
            // sends the LED-timer-on message.
            if (MessageBox.Show( Resources.AllFiltersWillBeDeleted, Resources.AreYouSure, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation ) != MessageBoxResult.OK)
              return;
          }

          msg = new Message(Message.MessageType.controlLEDTimer, false);
          device.sendMessage(msg);

          this.equalizerViewModel.Equalizer.Parent.Parent.SetSendMessagesActivated( false );
          // Sending is switched off for the grandparent only around parsing; Load below runs with
          // it back on.
          Equalizer loadedEq = Equalizer.readFromDocument(this.equalizerViewModel.Equalizer.Parent, Reader);
          this.equalizerViewModel.Equalizer.Parent.Parent.SetSendMessagesActivated( true );

          // Example: C:\eq\Room.eq stores Room.
          this.equalizerViewModel.Equalizer.CoefficientPath = Path.GetFileNameWithoutExtension(openFileDialog.FileName);

          this.equalizerViewModel.Equalizer.Load( loadedEq, true );

        }
        // These run after the reader is closed; the lists are rebuilt and the bypass properties
        // re-announced so the view shows the loaded state.
        this.equalizerViewModel.updateIIRFiltersList( );
        this.equalizerViewModel.updateFIRFiltersList( );
        this.equalizerViewModel.OnPropertyChanged( "IIRBypassed" );
        this.equalizerViewModel.OnPropertyChanged( "FIRBypassed" );

        msg = new Message(Message.MessageType.controlLEDTimer, true );
        device.sendMessage(msg);

        this.equalizerViewModel.MainViewModel.snackbarMessage( Resources.LoadingSuccessful );
      }
      catch (Exception error)
      {
        // A version mismatch shows its resource text; any other failure, including a missing
        // Version instruction, shows the exception's own message.
        if (error.Message == Resources.FileVersionDoesNotMatch)
          this.equalizerViewModel.MainViewModel.snackbarMessage( Resources.FileVersionDoesNotMatch, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        else
          this.equalizerViewModel.MainViewModel.snackbarMessage( error.Message, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning );
        // Sending is restored in case parsing failed while it was switched off.
        device.SendMessagesActivated = true;
      }
      finally
      {
        // On success the LED-timer-on message goes out twice, once above and once here.
        msg = new Message( Message.MessageType.controlLEDTimer, true );
        device.sendMessage( msg );
      }
    }
  }
}
