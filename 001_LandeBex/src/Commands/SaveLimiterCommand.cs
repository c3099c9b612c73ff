using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Saves the given limiter to a .lim file the user picks.
    /// </summary>
    public class SaveLimiterCommand : ICommand
    {
        private Limiter limiter;
        private LimiterViewModel limiterViewModel;

        public SaveLimiterCommand(Limiter limiter, LimiterViewModel limiterViewModel)
        {
            this.limiter = limiter;
            this.limiterViewModel = limiterViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Always enabled. The limiter is fixed when the command is built.
            return true;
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
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".lim";
                saveFileDialog.Filter = "Limiter (.lim)|*.lim";

                Nullable<bool> result = saveFileDialog.ShowDialog();

                // ShowDialog returns bool?, so both false and null count as cancelled.
                if (result == true)
                {
                    string filename = saveFileDialog.FileName;
                    // The limiter passed to the constructor is saved, not the view model's current
                    // limiter.
                    XmlWriterWrapper.saveToFile(limiter, filename);
                    limiterViewModel.MainViewModel.snackbarMessage(Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                }
                else
                {
                    // Cancelling is reported with an error box rather than a snackbar.
                    MessageBox.Show(Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                limiterViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
