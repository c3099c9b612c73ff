using LandeBex.Models;
using LandeBex.ViewModels;
using MaterialDesignThemes.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Command for synchronizing between device and LandeBex.
    /// </summary>
    public class SynchronizeCommand : ICommand
    {
        /// <summary>
        /// The current device.
        /// </summary>
        private Device device;
        /// <summary>
        /// The current view model (can be null).
        /// </summary>
        private IViewModel viewModel;

        /// <summary>
        /// Constructor of synchronize command.
        /// </summary>
        public SynchronizeCommand(Device device, IViewModel viewModel)
        {
            this.device = device;
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Command can always execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Required by ICommand; never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Execute the synchronize command.
        /// </summary>
        /// <param name="parameter"></param>
        public async void Execute(object parameter)
        {
            try
            {
                // Progress raises its callback on the thread that created it, here the calling UI
                // thread.
                var progressHandler = new Progress<int>(value =>
                   {
                       if (viewModel != null)
                           viewModel.Progress = value;
                       device.Progress = value;
                   });
                // The sync runs off the UI thread so the window stays responsive.
                await Task.Run(() => device.SynchronizeDevice(progressHandler));
                //Output succeeded message
                if (viewModel != null)
                {
                    viewModel.MainViewModel.snackbarMessage(string.Format(
                        Properties.Resources.LevelZandDeviceWereSuccessfullySynchronized,
                        device.DataSheet.DeviceType, device.ID),
                        MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
            }
            catch (Exception e)
            {
                if (viewModel != null)
                    viewModel.MainViewModel.snackbarMessage(e);
                // Sending is switched back on after a failure, since the sync may have turned it
                // off partway.
                device.SendMessagesActivated = true;
            }
            finally
            {
                //Reset Progress Bar
                device.Progress = 0;
                // The view model's window is closed on both success and failure.
                if (viewModel != null)
                    viewModel.CloseAction();
            }
        }
    }
}
