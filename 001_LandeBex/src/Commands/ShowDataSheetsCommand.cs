using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;
using LandeBex.ViewModels;
using LandeBex.Models;
using LandeBex.Misc;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the data sheet window and reuses it while it is loaded.
    /// </summary>
    public class ShowDataSheetsCommand : ICommand
    {
        private DataSheetView dataSheetView;
        private MainViewModel mainViewModel;

        //to open other GUI by clicking on Btn
        public ShowDataSheetsCommand(MainViewModel mainViewModel)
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
                // A closed window is no longer loaded and cannot be reopened, so a new one is
                // created.
                if (dataSheetView == null || !dataSheetView.IsLoaded)
                {
                    dataSheetView = new DataSheetView(mainViewModel);
                }
                dataSheetView.Show();
                dataSheetView.Activate();
                // Activate does not restore a minimized window, so the state is set back to
                // Normal.
                if (dataSheetView.WindowState == WindowState.Minimized)
                {
                    dataSheetView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
