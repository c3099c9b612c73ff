using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.Views;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Resets one output that was fixed when the command was built, after the user confirms.
    /// </summary>
    public class ResetOutputCommand : ICommand
    {
        private Output currentOutput;
        private OutputControlViewModel outputControlViewModel;

        public ResetOutputCommand(Output currentOutput, OutputControlViewModel outputControlViewModel)
        {
            this.currentOutput = currentOutput;
            this.outputControlViewModel = outputControlViewModel;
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
            // The device is found through the output's parent, not through the view model's
            // current device.
            Device device = this.currentOutput.Parent.getDevice();
            try
            {
                Message message = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(message);
                device.IsBusy = true;
                currentOutput.Reset(true);
                message = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(message);
                outputControlViewModel.MainViewModel.snackbarMessage(Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
            }
            catch (Exception e)
            {
                outputControlViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                // If getDevice returned null, this line would throw outside the catch block.
                device.IsBusy = false;
            }
        }
    }
}
