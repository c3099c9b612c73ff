using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Writes the current FIR coefficients to a text file, one value per line.
    /// </summary>
    public class SaveFIRCommand : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public SaveFIRCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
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
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".txt";
                saveFileDialog.Filter = "Text (.txt)|*.txt";
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    string filterStr = "";
                    for (int i = 0; i < equalizerViewModel.Equalizer.FirCoefficients.Length; i++)
                    {
                        // en-GB formats with a '.' separator whatever the user's locale, so a
                        // value is written as 0.25 and not 0,25.
                        filterStr += equalizerViewModel.Equalizer.FirCoefficients[i].ToString(CultureInfo.CreateSpecificCulture("en-GB"));
                        // There is no newline after the last value. An empty coefficient array
                        // writes an empty file.
                        if (i != equalizerViewModel.Equalizer.FirCoefficients.Length - 1)
                        {
                            filterStr += "\n";
                        }
                    }
                    File.WriteAllText(fileName, filterStr);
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
