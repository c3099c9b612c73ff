using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Fully loads every preset from the device, then saves the whole device to a .device file.
    /// </summary>
    public class SaveDeviceCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public SaveDeviceCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The method is async void, so exceptions must be caught in here. Any escaping exception
        /// would reach the dispatcher.
        /// </summary>
        public async void Execute(object parameter)
        {
            Device device = mainViewModel.CurrentDevice;
            try
            {
                // Saving requires a full load. Answering No aborts, and the finally block still
                // closes the progress view.
                MessageBoxResult result = MessageBox.Show(Resources.CompletelyLoadDevice, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch(result)
                {
                    case MessageBoxResult.Yes:
                        device.IsBusy = true;
                        // The Progress<int> is created on the UI thread, so device.Progress is
                        // updated on that thread while the sync runs in the background.
                        var progressHandler = new Progress<int>(value => { device.Progress = value; });
                        // The progress view is shown with 8 as its argument.
                        device.createAndShowProgressView(8);
                        // The sync runs on the thread pool to keep the UI responsive. The await
                        // resumes on the UI thread before the file dialog opens.
                        await Task.Run(() =>
                        {
                            device.SynchronizeAllPresets(progressHandler);
                        });
                        break;
                    case MessageBoxResult.No:
                    default:
                        MessageBox.Show(Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                }

                // Write files
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".device";
                saveFileDialog.Filter = "Device (.device)|*.device";

                Nullable<bool> dialogReply = saveFileDialog.ShowDialog();

                if (dialogReply == true)
                {
                    string filename = saveFileDialog.FileName;
                    // Reads CurrentDevice again instead of the local device, so a device switched
                    // during the sync would be the one saved.
                    XmlWriterWrapper.saveToFile(mainViewModel.CurrentDevice, filename);
                    mainViewModel.snackbarMessage(Resources.DeviceSuccessfullySaved, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                }
                else
                {
                    mainViewModel.snackbarMessage(Resources.SavingNotSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Warning);
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                // closeProgressView is called even when the progress view was never opened,
                // because the user answered No.
                device.closeProgressView();
                device.IsBusy = false;
            }
        }

    }
}
