using LandeBex.Commands;
using LandeBex.Models;
using System.ComponentModel;

namespace LandeBex.ViewModels
{
    /// <summary>
    /// View model for managing product data sheets. The sheet list itself belongs to MainViewModel,
    /// and this class holds only the selection and the commands.
    /// </summary>
    public class DataSheetViewModel: INotifyPropertyChanged
    {
        private LoadDataSheetImageCommand loadDataSheetImageCommand;
        private LoadDataSheetsCommand loadDataSheetsCommand;
        private SaveDataSheetsCommand saveDataSheetsCommand;
        private AddDataSheetCommand addDataSheetCommand;
        private DeleteDataSheetCommand deleteDataSheetCommand;
        private DataSheet selectedDataSheet;

        public LoadDataSheetImageCommand LoadDataSheetImageCommand
        {
            get => loadDataSheetImageCommand; 
            set 
            { 
                loadDataSheetImageCommand = value;
                OnPropertyChanged("LoadDataSheetImageCommand");
            }
        }

        public LoadDataSheetsCommand LoadDataSheetsCommand
        {
            get => loadDataSheetsCommand;
            set
            {
                loadDataSheetsCommand = value;
                OnPropertyChanged("LoadDataSheetsCommand");
            }
        }
        public SaveDataSheetsCommand SaveDataSheetsCommand
        {
            get => saveDataSheetsCommand;
            set
            {
                saveDataSheetsCommand = value;
                OnPropertyChanged("SaveDataSheetsCommand");
            }
        }

        public AddDataSheetCommand AddDataSheetCommand
        {
            get => addDataSheetCommand;
            set
            {
                addDataSheetCommand = value;
                OnPropertyChanged("AddDataSheetCommand");
            }
        }

        public DeleteDataSheetCommand DeleteDataSheetCommand
        {
            get => deleteDataSheetCommand;
            set
            {
                deleteDataSheetCommand = value;
                OnPropertyChanged("DeleteDataSheetCommand");
            }
        }

        public DataSheet SelectedDataSheet
        {
            get => selectedDataSheet;
            set
            {
                selectedDataSheet = value;
                OnPropertyChanged("SelectedDataSheet");
            }
        }

        public MainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// The commands receive this instance before MainViewModel is assigned, so they must not
        /// read it during construction. The first sheet is preselected when one exists. With an
        /// empty list the selection stays null.
        /// </summary>
        public DataSheetViewModel(MainViewModel mainViewModel)
        {
            this.loadDataSheetImageCommand = new LoadDataSheetImageCommand(this);
            this.loadDataSheetsCommand = new LoadDataSheetsCommand(this);
            this.saveDataSheetsCommand = new SaveDataSheetsCommand(this);
            this.addDataSheetCommand = new AddDataSheetCommand(this);
            this.deleteDataSheetCommand = new DeleteDataSheetCommand(this);
            MainViewModel = mainViewModel;
            if(mainViewModel.DataSheets.Count>0)
            {
                // Assigned through the field, so no change notification is raised. At this point
                // nothing can be subscribed yet anyway.
                selectedDataSheet = mainViewModel.DataSheets[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
