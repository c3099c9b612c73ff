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
    /// Saves the given output to a .output file the user picks.
    /// </summary>
    public class SaveOutputCommand : ICommand
    {
        private Output output;
        private OutputControlViewModel outputControlViewModel;

        public SaveOutputCommand(Output output, OutputControlViewModel outputControlViewModel)
        {
            this.output = output;
            this.outputControlViewModel = outputControlViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled when the command was built without an output. The output never changes
            // afterwards.
            return output != null;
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
                saveFileDialog.DefaultExt = ".output";
                saveFileDialog.Filter = "Output (.output)|*.output";

                Nullable<bool> result = saveFileDialog.ShowDialog();

                // Only true means the user confirmed. False or null is reported as a failed save.
                if (result == true)
                {
                    string filename = saveFileDialog.FileName;
                    XmlWriterWrapper.saveToFile(output, filename);
                    // Uses a message specific to outputs, unlike the generic SavingSuccessful text
                    // in the other save commands.
                    outputControlViewModel.MainViewModel.snackbarMessage(Resources.OutputSuccessfullySaved, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);

                }
                else
                {
                    MessageBox.Show(Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                outputControlViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
