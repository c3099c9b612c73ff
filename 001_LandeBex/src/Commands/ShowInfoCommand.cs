using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the info window, with at most one instance per command object.
    /// </summary>
    public class ShowInfoCommand : ICommand
    {
        private InfoView infoView;
        private MainViewModel mainViewModel;

        public ShowInfoCommand(MainViewModel mainViewModel)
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
                // The window is recreated after it has been closed, because a closed window cannot
                // be shown again.
                if (infoView == null || !infoView.IsLoaded)
                {
                    infoView = new InfoView();
                }
                infoView.Show();
                infoView.Activate();
                // Activate alone leaves a minimized window minimized, so its state is set to
                // Normal.
                if (infoView.WindowState == System.Windows.WindowState.Minimized)
                {
                    infoView.WindowState = System.Windows.WindowState.Normal;
                }

            }
            catch(Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
