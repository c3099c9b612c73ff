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
    /// Saves the given input to a .input file the user picks.
    /// </summary>
    public class SaveInputCommand : ICommand
    {
        private Input input;
        private InputControlViewModel inputControlViewModel;

        public SaveInputCommand(Input input, InputControlViewModel inputControlViewModel)
        {
            this.input = input;
            this.inputControlViewModel = inputControlViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled when the command was built without an input. The input is fixed for the
            // command's lifetime.
            return input != null;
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
                saveFileDialog.DefaultExt = ".input";
                saveFileDialog.Filter = "Input (.input)|*.input";

                Nullable<bool> result = saveFileDialog.ShowDialog();

                // Only true means the user confirmed. False or null is treated as a cancelled
                // save.
                if (result == true)
                {
                    string filename = saveFileDialog.FileName;
                    // Writes the input captured in the constructor, which the dialog choice does
                    // not affect.
                    XmlWriterWrapper.saveToFile(input, filename);
                    inputControlViewModel.MainViewModel.snackbarMessage(Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                }
                else
                {
                    MessageBox.Show(Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                inputControlViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
