using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Asks for confirmation, then resets the limiter of the current device and reports the outcome
    /// in a snackbar.
    /// </summary>
    public class ResetLimiterCommand : ICommand
    {
        private LimiterViewModel limiterViewModel;

        public ResetLimiterCommand(LimiterViewModel limiterViewModel)
        {
            this.limiterViewModel = limiterViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The LED timer message is sent with false before the reset and with true after it, so the
        /// reset runs between the two.
        /// </summary>
        public void Execute(object parameter)
        {
            MessageBoxResult result = MessageBox.Show(Resources.AreYouSure, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if(result != MessageBoxResult.OK)
            {
                return;
            }
            // The device is read before the try block so that the finally block can clear IsBusy
            // even when the reset throws.
            Device device = limiterViewModel.MainViewModel.CurrentDevice;
            try
            {
                Message message = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(message);
                device.IsBusy = true;
                limiterViewModel.Limiter.Reset(true);
                message = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(message);
                limiterViewModel.MainViewModel.snackbarMessage(Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
            }
            catch(Exception e)
            {
                limiterViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the device never stays busy
                // after this command.
                device.IsBusy = false;
            }
        }
    }
}
