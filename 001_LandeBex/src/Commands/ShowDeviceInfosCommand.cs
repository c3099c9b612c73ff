using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the device info window, reusing one open instance and bringing it to the front.
    /// </summary>
    public class ShowDeviceInfosCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private DeviceInfosView deviceInfosView;

        public ShowDeviceInfosCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                // A closed window cannot be shown again, so a new one is created once the old one
                // is unloaded.
                if (deviceInfosView == null || !deviceInfosView.IsLoaded)
                { 
                    deviceInfosView = new DeviceInfosView(mainViewModel);
                }

                deviceInfosView.Show();
                deviceInfosView.Activate();
                // Activate does not restore a minimized window, so its state is set back to
                // Normal.
                if (deviceInfosView.WindowState == WindowState.Minimized)
                {
                    deviceInfosView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
