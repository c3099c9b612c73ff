using System;
using System.Windows;
using System.Windows.Input;
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;

namespace LandeBex.Commands
{
    /// <summary>
    /// Saves the current device's preset to a .preset file that the user picks.
    /// </summary>
    public class SavePresetCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public SavePresetCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Only enabled while a device is selected. RequerySuggested refreshes this when the
            // selection changes.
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
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".preset";
                saveFileDialog.Filter = "Preset (.preset)|*.preset";

                Nullable<bool> result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    string filename = saveFileDialog.FileName;
                    // A MultiDevice uses its own preset. Any other device is cast to BeamDevice.
                    if (mainViewModel.CurrentDevice is MultiDevice device)
                    {
                        XmlWriterWrapper.saveToFile(device.CurrentPreset, filename);
                    }
                    else
                    {
                        // If the device is neither type, "as" yields null and this line throws,
                        // which the catch reports.
                        XmlWriterWrapper.saveToFile((mainViewModel.CurrentDevice as BeamDevice).CurrentPreset, filename);
                    }
                    mainViewModel.snackbarMessage(Resources.PresetSuccessfullySaved, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                } else
                {
                    // Cancelling the dialog is reported as a failed save.
                    MessageBox.Show(Resources.SavingNotSuccessful);
                }
            }
            catch(Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
