/*
 * Removes a data sheet from the main view model's shared DataSheets list after the user confirms,
 * then moves the selection onto an entry still in that list, or null.
 */
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Deletes the selected data sheet and selects the first remaining one. The file is written by
    /// SaveDataSheetsCommand.
    /// </summary>
    public class DeleteDataSheetCommand : ICommand
    {
        DataSheetViewModel dataSheetViewModel;

        public DeleteDataSheetCommand(DataSheetViewModel dataSheetViewModel)
        {
            this.dataSheetViewModel = dataSheetViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return dataSheetViewModel.SelectedDataSheet != null;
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
                // CanExecute is only checked again on RequerySuggested, so the selection may have
                // become null since then; this check keeps the dialog from opening with nothing to
                // delete.
                if (dataSheetViewModel.SelectedDataSheet == null)
                    return;
                // The prompt shows the sheet's DeviceType, and Yes is the default button, so Enter
                // confirms the deletion.
                if (MessageBox.Show(dataSheetViewModel.SelectedDataSheet.DeviceType, Resources.ConfirmDeletion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    dataSheetViewModel.MainViewModel.DataSheets.Remove(dataSheetViewModel.SelectedDataSheet);
                    // When the list becomes empty, the selection is set to null, which disables
                    // this command through CanExecute.
                    dataSheetViewModel.SelectedDataSheet = dataSheetViewModel.MainViewModel.DataSheets.Count > 0 ? dataSheetViewModel.MainViewModel.DataSheets[0] : null;
                }
            }
            catch (Exception e)
            {
                dataSheetViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
