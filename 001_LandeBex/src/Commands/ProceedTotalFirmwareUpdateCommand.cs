using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Second half of the total firmware update, run on the first handshake after the new
    /// firmware started: writes the factory presets and loads them as user presets, both from the
    /// data sheet's FactoryPresetsPath.
    /// </summary>
    public class ProceedTotalFirmwareUpdateCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private Device device;

        public ProceedTotalFirmwareUpdateCommand(MainViewModel mainViewModel)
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
        /// A null parameter resumes the sequence for the current device from the UI. Otherwise the
        /// parameter is the Device whose handshake showed the unfinished update.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (parameter == null)
            {
                device = mainViewModel.CurrentDevice;
            }
            else
            {
                device = parameter as Device;
            }

            try
            {
                // The wait view of TotalFirmwareUpdateCommand; the steps below open their own.
                device.closeProgressView();
                device.IsBusy = true;
                device.FirmwareUpdateNotFinished = true;

                await mainViewModel.SaveFactoryPresetsCommand.Execute(new object[] { device, true });
                await mainViewModel.LoadDeviceCommand.Execute(new object[] { device, true, true });

                // The update is complete: the device takes the data sheet's latest version as its own.
                Message msg = new Message(Message.MessageType.firmwareUpdateFinished, new object[] { }, new object[] { device.DataSheet.LatestFirmwareVersion });
                device.sendMessage(msg);

                // The next handshake reads FirmwareUpdateSuccessful: the device then counts as
                // saved and its network settings are read again.
                device.FirmwareUpdateNotFinished = false;
                device.FirmwareUpdateSuccessful = true;

                msg = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(msg);
                mainViewModel.snackbarMessage(Resources.FirmwareUpdateSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
            }
            catch (Exception e)
            {
                device.FirmwareUpdateNotFinished = false;
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                device.IsBusy = false;
                mainViewModel.IsFirmwareUpdateRunning = false;
            }
        }
    }
}
