using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Empties the message log of the current device and the status bar that shows its last
    /// message.
    /// </summary>
    public class ClearMessageLogCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public ClearMessageLogCommand(MainViewModel mainViewModel)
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
                // The log is bound to the view and filled from the dispatcher, so it is cleared
                // there too.
                Application.Current.Dispatcher.Invoke(() => mainViewModel.CurrentDevice.Messages.Clear());
                mainViewModel.CurrentDevice.SelectedMessage = null;
                mainViewModel.StatusBarText = "";
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
