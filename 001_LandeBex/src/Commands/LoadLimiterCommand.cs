/*
 * Loads a limiter from a .lim XML file into the view model's limiter after the user confirms. No
 * version instruction is checked: the reader goes straight to Limiter.readFromDocument with
 * sending disabled on the limiter's grandparent. The overwrite prompt appears only after parsing
 * has succeeded.
 */
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace LandeBex.Commands
{
  public class LoadLimiterCommand : ICommand
  {
    private LimiterViewModel limiterViewModel;

    public LoadLimiterCommand( LimiterViewModel limiterViewModel )
    {
      this.limiterViewModel = limiterViewModel;
    }

    public bool CanExecute( object parameter )
    {
      return true;
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }
    public void Execute( object parameter )
    {
      try
      {
        // The dialog sits inside the try, so any exception from here on ends in the snackbar.
        OpenFileDialog openFileDialog = new OpenFileDialog { DefaultExt = ".lim", Filter = "Limiter (.lim)|*.lim" };

        bool? success = openFileDialog.ShowDialog( );
        if (success == true)
        {
          Message msg = new Message(Message.MessageType.controlLEDTimer, false);
          this.limiterViewModel.MainViewModel.CurrentDevice.sendMessage(msg);

          using (XmlReader reader = XmlReader.Create(openFileDialog.FileName))
          {
            this.limiterViewModel.Limiter.Parent.Parent.SetSendMessagesActivated( false );
            Limiter limiter = Limiter.readFromDocument(this.limiterViewModel.Limiter.Parent, reader);
            this.limiterViewModel.Limiter.Parent.Parent.SetSendMessagesActivated( true );

            // Cancelling skips only the Load; the parsed limiter is discarded and the LED timer is
            // still switched back on below.
            if (MessageBox.Show( Resources.WarningOverwriteLimiter, Resources.AreYouSure, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation ) == MessageBoxResult.OK)
            {
              this.limiterViewModel.Limiter.Load( limiter, true );
              this.limiterViewModel.MainViewModel.snackbarMessage( Resources.LoadingSuccessful );
            }          
          }

          msg = new Message(Message.MessageType.controlLEDTimer, true );
          this.limiterViewModel.MainViewModel.CurrentDevice.sendMessage(msg );
        }
      }
      catch (Exception error)
      {
        // The catch restores sending and the LED timer, since a failure during parsing can leave
        // both switched off.
        this.limiterViewModel.MainViewModel.snackbarMessage( error );
        this.limiterViewModel.Limiter.Parent.Parent.SetSendMessagesActivated( true );
        this.limiterViewModel.MainViewModel.CurrentDevice.sendMessage( new Message( Message.MessageType.controlLEDTimer, true ) );
      }
    }
  }
}
