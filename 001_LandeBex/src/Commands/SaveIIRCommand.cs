/*
 * WPF command that asks for a .txt path and writes to it the BiquadExport text of every activated
 * filter in the view model's IIR list, in list order. A crossover contributes the exports of its
 * sub-filters instead of its own. WriteAllText replaces any existing file as a whole. On success a
 * snackbar appears, a cancelled dialog shows an error box, and exceptions go to the snackbar.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Writes the normalised biquad coefficients of the activated IIR filters to a text file, one
    /// biquad per line.
    /// </summary>
    public class SaveIIRCommand : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public SaveIIRCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
        /// <summary>
        /// The accessors are empty because CanExecute always returns true, so there is no change to
        /// report.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".txt";
                saveFileDialog.Filter = "Text (.txt)|*.txt";
                saveFileDialog.Title = Properties.Resources.BiquadCoefficients;
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Exports are joined exactly as returned, so any separator between biquads
                    // must come from BiquadExport itself.
                    string filterStr = "";
                    // The view model's list hides protected filters outside admin mode. A
                    // crossover is exported as the biquads of its sub-filters.
                    foreach (Filter filter in equalizerViewModel.IIRFilters)
                    {
                        // A deactivated crossover is skipped along with all of its sub-filters.
                        if (!filter.Activated)
                            continue;
                        if (filter is Crossover)
                        {
                            // Only the crossover's own Activated flag is checked; each sub-filter
                            // is exported whatever its own flag.
                            foreach (Filter subfilter in (filter as Crossover).Filters)
                            {
                                filterStr += subfilter.BiquadExport();
                            }
                        }
                        else
                        {
                            filterStr += filter.BiquadExport();
                        }
                    }
                    // If no filter is activated, an empty file is written.
                    File.WriteAllText(saveFileDialog.FileName, filterStr);
                    equalizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
