using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Recalculates the delays and gains of the current beam device's beams, sends them and
    /// redraws the plots.
    /// </summary>
    public class UpdateBeamCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public UpdateBeamCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice is BeamDevice && !mainViewModel.CurrentDevice.IsBusy;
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
                BeamDevice beamDevice = mainViewModel.CurrentDevice as BeamDevice;
                // This runs in the background, behind the busy overlay.
                beamDevice.updateAllAsync();
                beamDevice.RefreshModificationDateActivated = true;
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
