using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Resets one input that was fixed when the command was built, after the user confirms.
    /// </summary>
    public class ResetInputCommand : ICommand
    {
        private Input currentInput;
        private InputControlViewModel inputControlViewModel;

        public ResetInputCommand(Input currentInput, InputControlViewModel inputControlViewModel)
        {
            this.currentInput = currentInput;
            this.inputControlViewModel = inputControlViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            MessageBoxResult result = MessageBox.Show(Resources.AreYouSure, "", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (result != MessageBoxResult.OK)
            {
                return;
            }
            // The device comes from the view model's current device, not from the input itself.
            Device device = inputControlViewModel.MainViewModel.CurrentDevice;
            try
            {
                Message message = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(message);
                // IsBusy is set after the first LED message, so that message is sent while the
                // device is not marked busy.
                device.IsBusy = true;
                currentInput.Reset(true);
                message = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(message);
                inputControlViewModel.MainViewModel.snackbarMessage(Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
            }
            catch (Exception e)
            {
                inputControlViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                // This clears the flag even when the confirmation passed but sending a message
                // threw.
                device.IsBusy = false;
            }
        }
    }
}
