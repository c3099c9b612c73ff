/*
 * WPF command that saves the current device's message log as a text file, with one line per
 * message in the order of the Messages collection. It is enabled only while a device is selected,
 * and the dialog offers .txt and .log. Cancelling shows an error box, and exceptions from the
 * dialog or the write go to the snackbar.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Writes the message log of the current device to a text file, one message per line.
    /// </summary>
    public class SaveMessageLogCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public SaveMessageLogCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null;
        }

        /// <summary>
        /// RequerySuggested re-evaluates CanExecute, so the command becomes available as soon as a
        /// device is selected.
        /// </summary>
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
                saveFileDialog.DefaultExt = ".txt";
                // Each filter entry is a display text followed by its pattern, and the first pair
                // (.txt) is preselected.
                saveFileDialog.Filter = "Text (.txt)|*.txt|Log (.log)|*.log";
                // ShowDialog returns a nullable bool, so both null and false count as a cancel.
                // WriteAllLines replaces an existing file, and an empty log gives an empty file.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Time, status, type, the string on the wire and its readable description,
                    // separated by tabs.
                    File.WriteAllLines(saveFileDialog.FileName, mainViewModel.CurrentDevice.Messages.Select(message =>
                        message.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message.Status + "\t" + message.Type + "\t" + message.MsgString + "\t" + message.Description));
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
