using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Resets the current device, or a Device passed as parameter, to its defaults and sends the
    /// result to it.
    /// </summary>
    public class ResetDeviceCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public ResetDeviceCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled while the device is busy, so two long operations cannot run on the same
            // device.
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public async void Execute(object parameter)
        {
            Device device;
            // A parameter that is not a Device means the current device. Otherwise the parameter
            // is taken as the Device to reset.
            if (parameter == null)
            {
                device = mainViewModel.CurrentDevice;
            }
            else
            {
                device = parameter as Device ?? mainViewModel.CurrentDevice;
            }
            device.IsBusy = true;
            // A null parameter converts to false, so a call without an argument always asks for
            // confirmation.
            if ((!(parameter is Device) && Convert.ToBoolean(parameter) == true) || MessageBox.Show(Properties.Resources.AreYouSure, Properties.Resources.ResetDevice, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                try
                {
                    var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                    device.sendMessage(message);
                    // Sending is off during the local Reset, so the reset values are not sent one
                    // by one. They go to the device in the single Send below.
                    device.SendMessagesActivated = false;
                    device.Reset(false);
                    device.SendMessagesActivated = true;
                    device.createAndShowProgressView(4);
                    var progressHandler = new Progress<int>(value =>
                    {
                        device.Progress = value;
                    });
                    device.ProgressIsIndeterminate = false;
                    await Task.Run(() => device.Send(progressHandler));
                    // After the data is sent, the current preset is loaded by number so the device
                    // applies it.
                    message = new Message(Message.MessageType.loadPreset, new object[] { device.CurrentPreset.Number, 1 }, new object[0]);
                    device.sendMessage(message);
                    message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                    device.sendMessage(message);
                    mainViewModel.snackbarMessage(Properties.Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
                catch (Exception e)
                {
                    mainViewModel.snackbarMessage(Properties.Resources.ErrorResettingDevice, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Error, e);
                }
                finally
                {
                    // This runs on success and on failure. The cancel branch below clears IsBusy
                    // itself because it never enters the try.
                    device.closeProgressView();
                    device.IsBusy = false;
                }
            }
            else
            {
                device.IsBusy = false;
            }
        }
    }
}
