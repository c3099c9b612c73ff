using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// First half of the total firmware update: signal processor and microcontroller firmware from
    /// the data sheet's paths. The microcontroller restarts the device; on its next handshake
    /// RefreshDevicesCommand sees FirmwareUpdateNotFinished and runs
    /// ProceedTotalFirmwareUpdateCommand for the presets.
    /// </summary>
    public class TotalFirmwareUpdateCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private Device device;

        public TotalFirmwareUpdateCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// A null parameter means the UI started it for the current device, which is confirmed
        /// first. Otherwise the parameter is the Device whose handshake reported old firmware.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (parameter == null)
            {
                device = mainViewModel.CurrentDevice;
                if (MessageBox.Show(Resources.TotalFirmwareQuestion, Resources.FirmwareUpdate, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            else
            {
                device = parameter as Device;
            }

            try
            {
                device.IsBusy = true;
                mainViewModel.IsFirmwareUpdateRunning = true;
                // While this is set, the steps below keep their success messages back; a failing
                // step throws, which ends the sequence here with its error shown.
                device.FirmwareUpdateNotFinished = true;
                device.FirmwareUpdateSuccessful = false;

                Message msg = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(msg);

                await mainViewModel.FirmwareUpdateCommand.Execute(new object[] { device, true });
                // The microcontroller goes last: it ends the link and starts the refresh that
                // finds the restarted device.
                await mainViewModel.FirmwareUpdateMicrocontrollerCommand.Execute(new object[] { device, true });

                // Closed by ProceedTotalFirmwareUpdateCommand once the device is back.
                device.createAndShowProgressView(5);
            }
            catch (Exception e)
            {
                device.FirmwareUpdateNotFinished = false;
                mainViewModel.IsFirmwareUpdateRunning = false;
                device.IsBusy = false;
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
