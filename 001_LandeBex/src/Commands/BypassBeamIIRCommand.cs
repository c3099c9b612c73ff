using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Switches the IIR bypass of the beam equalizer, which turns the channel filters behind every
    /// IIR beam filter off or back on.
    /// </summary>
    public class BypassBeamIIRCommand : ICommand
    {
        private BeamEqualizerViewModel beamEqualizerViewModel;

        public BypassBeamIIRCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return !beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            var beamDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;
            try
            {
                beamDevice.IsBusy = true;
                // setIIRBypassed switches the LED timer off and on around the changes it sends; the
                // IIRBypassed change redraws the plot.
                beamEqualizerViewModel.BeamEqualizer.setIIRBypassed(!beamEqualizerViewModel.BeamEqualizer.IIRBypassed, true);
                beamDevice.RefreshModificationDateActivated = true;
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                beamDevice.IsBusy = false;
            }
        }
    }
}
