using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Sets the image of the selected data sheet from a file in the images folder.
    /// </summary>
    public class LoadDataSheetImageCommand : ICommand
    {
        private DataSheetViewModel dataSheetViewModel;

        public LoadDataSheetImageCommand(DataSheetViewModel dataSheetViewModel)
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
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Properties.Resources.AllSupportedImageFormats + "|*.jpg;*.jpeg;*.png|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Portable Network Graphic (*.png)|*.png";
                openFileDialog.Title = Properties.Resources.LoadImage;
                // The dialog starts in the images folder because only files directly in that folder
                // are accepted.
                openFileDialog.InitialDirectory = System.IO.Path.Combine(Setup.LandeBexFolder,"images");
                if (openFileDialog.ShowDialog() == true)
                {
                    // Only the file name is stored, so the image is found relative to the images
                    // folder.
                    string safeFileName = openFileDialog.SafeFileName;
                    // The folder check is case-sensitive, so a path that names the same folder in
                    // different case is rejected.
                    if (System.IO.Path.GetDirectoryName(openFileDialog.FileName) == System.IO.Path.Combine(Setup.LandeBexFolder, "images"))
                    {
                        dataSheetViewModel.SelectedDataSheet.ImageFileName = safeFileName;
                    }
                    else
                    {
                        MessageBox.Show("Nur Bilder aus dem Verzeichnis \"" + System.IO.Path.Combine(Setup.LandeBexFolder, "images") + "\" können verwendet werden.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception e)
            {
                dataSheetViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
