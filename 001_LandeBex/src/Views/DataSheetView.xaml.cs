/*
 * Window for data sheets, bound to a DataSheetViewModel. The sheets are saved by that view model's
 * command each time the window closes.
 */
using System.Windows;
using System.ComponentModel;
using LandeBex.ViewModels;

namespace LandeBex.Views {
    /// <summary>
    /// Interaction logic for DataSheetView.xaml
    /// </summary>
    public partial class DataSheetView : Window {
        private DataSheetViewModel dataSheetViewModel;

        public DataSheetView(MainViewModel mainViewModel) {
            InitializeComponent();
            dataSheetViewModel = new DataSheetViewModel(mainViewModel);
            DataContext = dataSheetViewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs the save command with no parameter on every close, including when the window is
            // closed from its title bar.
            dataSheetViewModel.SaveDataSheetsCommand.Execute(null);
        }
    }
}
