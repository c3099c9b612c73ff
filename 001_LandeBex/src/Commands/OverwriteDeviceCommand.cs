using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Asks the user to confirm, then overwrites the device on a worker thread and reports progress
    /// to the sync view.
    /// </summary>
    public class OverwriteDeviceCommand : ICommand
    {
        private Device device;
        private SyncViewModel syncViewModel;

        public OverwriteDeviceCommand(Device device, SyncViewModel syncViewModel)
        {
            this.device = device;
            this.syncViewModel = syncViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The accessors are empty because CanExecute is constant, so there is never a change to
        /// announce.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public async void Execute(object parameter)
        {
            if (MessageBox.Show(Properties.Resources.AreYouSure, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                return;
            }
            try
            {
                // Progress<int> is created on the UI thread, so every reported value is posted
                // back to that thread before it touches the view model.
                var progressHandler = new Progress<int>(value =>
                {
                    syncViewModel.Progress = value;
                });

                await Task.Run(() => device.OverwriteDevice(progressHandler));

                // The sync window closes only after OverwriteDevice returns without throwing. On
                // an exception it stays open and the error goes to the snackbar.
                syncViewModel.CloseAction();
                syncViewModel.MainViewModel.snackbarMessage(Properties.Resources.Finished, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
            }
            catch (Exception e)
            {
                syncViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
