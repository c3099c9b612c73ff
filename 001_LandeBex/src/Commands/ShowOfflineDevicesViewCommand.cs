using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the window that adds an offline (demo) device, and reuses it while it is loaded.
    /// </summary>
    public class ShowOfflineDevicesViewCommand : ICommand
    {
        private OfflineDevicesView offlineDevicesView;
        private MainViewModel mainViewModel;

        public ShowOfflineDevicesViewCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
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
            try
            {
                // The window closes itself after adding a device, and a closed window cannot be
                // shown again, so a new one is created.
                if (offlineDevicesView == null || !offlineDevicesView.IsLoaded)
                {
                    offlineDevicesView = new OfflineDevicesView(mainViewModel);
                }
                offlineDevicesView.Show();
                offlineDevicesView.Activate();
                // Activate does not restore a minimized window, so the state is set back to
                // Normal.
                if (offlineDevicesView.WindowState == WindowState.Minimized)
                {
                    offlineDevicesView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
