using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Adds a new data sheet of the kind named by the command parameter and selects it.
    /// </summary>
    public class AddDataSheetCommand : ICommand
    {
        DataSheetViewModel dataSheetViewModel;

        public AddDataSheetCommand(DataSheetViewModel dataSheetViewModel)
        {
            this.dataSheetViewModel = dataSheetViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Empty accessors mean the button is never re-queried; CanExecute always returns true
        /// anyway.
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
                // Any parameter other than "Multi" or "Beam" adds nothing, so the last existing
                // data sheet gets selected, or indexing throws when the list is empty.
                switch (Convert.ToString(parameter))
                {
                    case "Multi":
                        dataSheetViewModel.MainViewModel.DataSheets.Add(new MultiDataSheet());
                        break;
                    case "Beam":
                        dataSheetViewModel.MainViewModel.DataSheets.Add(new BeamDataSheet());
                        break;
                }
                // Assumes the sheet just added is at the end of the list.
                dataSheetViewModel.SelectedDataSheet = dataSheetViewModel.MainViewModel.DataSheets[dataSheetViewModel.MainViewModel.DataSheets.Count - 1];
            }
            catch (Exception e)
            {
                dataSheetViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
