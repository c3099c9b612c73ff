using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;
using LandeBex.ViewModels;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the admin window and reuses it while it is loaded.
    /// </summary>
    public class ShowAdminModeCommand : ICommand
    {
        private AdminView adminView;
        private MainViewModel mainViewModel;

        //to open other GUI by clicking on Btn
        public ShowAdminModeCommand(MainViewModel mainViewModel)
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
                // A window that has been closed is no longer loaded and cannot be shown again, so
                // a new one is created.
                if (adminView == null || !adminView.IsLoaded)
                {
                    adminView = new AdminView(mainViewModel);
                }
                // Activate brings an already open window to the front.
                adminView.Show();
                adminView.Activate();
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
