using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Switches the FIR bypass of the beam equalizer and passes it on to the FIR of the beam's
    /// outputs.
    /// </summary>
    public class BypassBeamFIRCommand : ICommand
    {
        private BeamEqualizerViewModel beamEqualizerViewModel;

        public BypassBeamFIRCommand(BeamEqualizerViewModel beamEqualizerViewModel)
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
                // setFIRBypassed switches the LED timer off and on around the changes it sends; the
                // FIRBypassed change redraws the plot.
                beamEqualizerViewModel.BeamEqualizer.setFIRBypassed(!beamEqualizerViewModel.BeamEqualizer.FIRBypassed, true);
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
