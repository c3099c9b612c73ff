using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the network settings window of the current device, reusing one open instance for the
    /// same device and bringing it to the front.
    /// </summary>
    public class ShowNetworkSettingsCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private NetworkSettingsView networkSettingsView;
        private Device device;

        public ShowNetworkSettingsCommand(MainViewModel mainViewModel)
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
                // The window takes the device and its addresses when it is created, so another
                // device gets a new window; so does a closed one, which cannot be shown again.
                if (networkSettingsView == null || !networkSettingsView.IsLoaded || device != mainViewModel.CurrentDevice)
                {
                    networkSettingsView?.Close();
                    device = mainViewModel.CurrentDevice;
                    networkSettingsView = new NetworkSettingsView(mainViewModel, device.Communicator is EthernetCommunicator);
                }

                networkSettingsView.Show();
                networkSettingsView.Activate();
                // Activate does not restore a minimized window, so its state is set back to
                // Normal.
                if (networkSettingsView.WindowState == WindowState.Minimized)
                {
                    networkSettingsView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
