using LandeBex.Misc;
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
    /// Exports the beam configuration of the current device as an .xglc text file.
    /// </summary>
    public class SaveBeamConfigurationCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public SaveBeamConfigurationCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Also false when there is no current device, because "is" yields false for null.
            return (mainViewModel.CurrentDevice is BeamDevice);
        }
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public async void Execute(object parameter)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".xglc";
                saveFileDialog.Filter = "GLL Configuration File (.xglc)|*.xglc";
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    // The cast relies on the current device still being a BeamDevice at this
                    // point. Otherwise "as" yields null, and the call throws into the catch.
                    string document = await (mainViewModel.CurrentDevice as BeamDevice).exportBeamConfigToDocument();
                    // WriteAllText replaces an existing file of the same name.
                    File.WriteAllText(fileName, document);
                    mainViewModel.snackbarMessage(Properties.Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
