using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Writes all data sheets of the main view model to one XML file in the datasheets folder.
    /// </summary>
    public class SaveDataSheetsCommand : ICommand
    {
        private DataSheetViewModel dataSheetViewModel;

        public SaveDataSheetsCommand(DataSheetViewModel dataSheetViewModel)
        {
            this.dataSheetViewModel = dataSheetViewModel;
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
                // Save datasheets
                string folderPath = System.IO.Path.Combine(Setup.LandeBexFolder, "datasheets", "datasheets.ds");
                // Copies the collection into a List<DataSheet> so the serializer gets a plain list
                // type.
                List<DataSheet> datasheetsToSave = new List<DataSheet>();
                foreach (DataSheet datasheet in this.dataSheetViewModel.MainViewModel.DataSheets)
                {
                    datasheetsToSave.Add(datasheet);
                }
                // Appending "xml" to the path gives "datasheets.dsxml" as the file name.
                Serializer.SerializeObject(datasheetsToSave, folderPath + "xml");
                dataSheetViewModel.MainViewModel.snackbarMessage(Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
            }
            catch (Exception e)
            { 
                dataSheetViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
