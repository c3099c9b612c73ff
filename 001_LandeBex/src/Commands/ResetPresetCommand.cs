/*
 * Resets the current preset of a device after a confirmation box, choosing between MultiDevice and
 * BeamDevice by runtime type.
 */
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
  public class ResetPresetCommand : ICommand
  {
    private MainViewModel mainViewModel;
    private Device device;

    public ResetPresetCommand( MainViewModel mainViewModel )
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
    public void Execute( object parameter )
    {
      // The question comes first, so declining returns before any device is chosen or marked busy.
      if (MessageBox.Show( Resources.AreYouSure, "", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation ) != MessageBoxResult.OK)
        return;

        try
      {
        if (parameter == null)
          this.device = this.mainViewModel.CurrentDevice;
        else
          this.device = parameter as Device;

        // The LED timer is switched off before the reset and switched back on only after a
        // successful one.
        Message msg = new Message(Message.MessageType.controlLEDTimer, false);
        this.device.sendMessage(msg);
        this.device.IsBusy = true;

        // Any device that is not a MultiDevice is cast to BeamDevice, whose Reset takes a second
        // true argument.
        if (this.device is MultiDevice)
          ( this.device as MultiDevice ).CurrentPreset.Reset( true );
        else
          ( this.device as BeamDevice ).CurrentPreset.Reset( true, true );

        this.mainViewModel.snackbarMessage( Resources.ResetSuccessful );
        msg = new Message(Message.MessageType.controlLEDTimer, true);
        this.device.sendMessage(msg);
      }
      catch (Exception error)
      {
        this.mainViewModel.snackbarMessage( error );
      }
      finally
      {
        // IsBusy is cleared whether the reset succeeded or threw.
        this.device.IsBusy = false;
      }
    }
  }
}
