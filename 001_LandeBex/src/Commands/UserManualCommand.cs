using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the user manual that ships in the "manual" folder next to the program, with the
    /// program the system has for its file type.
    /// </summary>
    public class UserManualCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public UserManualCommand(MainViewModel mainViewModel)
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
                Process.Start(new ProcessStartInfo(Path.Combine(Setup.LandeBexFolder, "manual", "UserManual.txt")) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
