using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Asks for confirmation, then deletes all equalizer filters and refreshes the filter lists and
    /// the plot.
    /// </summary>
    public class ResetEqualizerCommand : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public ResetEqualizerCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The handlers are dropped, so WPF never requeries CanExecute; it stays true anyway.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            if(MessageBox.Show(Resources.AllFiltersWillBeDeleted, Resources.AreYouSure, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
            {
                return;
            }
            Device device = equalizerViewModel.MainViewModel.CurrentDevice;
            try
            {
                // Here IsBusy is set before the first message, unlike the other reset commands.
                device.IsBusy = true;
                Message message = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(message);
                equalizerViewModel.Equalizer.Reset(true);
                message = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(message);
                // The lists are rebuilt only after the reset, so they show the emptied filter
                // sets.
                equalizerViewModel.updateIIRFiltersList();
                equalizerViewModel.updateFIRFiltersList();
                // The old selection would point to a filter that was deleted, so it is cleared
                // before the plot is redrawn.
                equalizerViewModel.SelectedFilter = null;
                equalizerViewModel.UpdatePlot();
                equalizerViewModel.MainViewModel.snackbarMessage(Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                device.IsBusy = false;
            }

        }
    }
}
