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
    /// Saves the given equalizer to a .eq file the user picks.
    /// </summary>
    public class SaveEqualizerCommand : ICommand
    {
        private Equalizer currentEqualizer;
        private EqualizerViewModel equalizerViewModel;

        public SaveEqualizerCommand(Equalizer currentEqualizer, EqualizerViewModel equalizerViewModel)
        {
            this.currentEqualizer = currentEqualizer;
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled when the equalizer has no IIR and no FIR filters, so an empty equalizer
            // cannot be saved. Throws if either list is null.
            return currentEqualizer.IIRFilters.Count > 0 || currentEqualizer.FIRFilters.Count > 0;
        }

        public event EventHandler CanExecuteChanged
        {
            // RequerySuggested re-evaluates the filter counts after input events, which enables
            // the command once a filter is added.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".eq";
                saveFileDialog.Filter = "Equalizer (.eq)|*.eq";

                Nullable<bool> result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    string filename = saveFileDialog.FileName;
                    XmlWriterWrapper.saveToFile(currentEqualizer, filename);
                    equalizerViewModel.MainViewModel.snackbarMessage(Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                }
                else
                {
                    // Cancelling the dialog is reported as a failed save, the same as in the other
                    // save commands.
                    MessageBox.Show(Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
