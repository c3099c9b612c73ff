using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the equalizer window for one beam, but only while a BeamDevice is selected.
    /// </summary>
    public class ShowBeamEqualizerCommand : ICommand
    {
        private Beam beam;
        private BeamEqualizerView beamEqualizerView;
        private BeamControlViewModel beamControlViewModel;

        public ShowBeamEqualizerCommand(Beam beam, BeamControlViewModel beamControlViewModel)
        {
            this.beam = beam;
            this.beamControlViewModel = beamControlViewModel;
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
            // The pattern variable device and parentDevice below are not used after the check.
            if(!(beamControlViewModel.MainViewModel.CurrentDevice is BeamDevice device))
            {
                return;
            }
            Device parentDevice = beamControlViewModel.MainViewModel.CurrentDevice;
            try
            {
                if (beamEqualizerView == null || !beamEqualizerView.IsLoaded)
                {
                    // The transfer function points are computed before the window is built, so its
                    // first plot has data. A reused window skips this step.
                    beam.BeamEqualizer.updateIirTransferFunctionPoints();
                    beamEqualizerView = new BeamEqualizerView(beam.BeamEqualizer, beamControlViewModel.MainViewModel);
                }
                beamEqualizerView.Show();
                beamEqualizerView.Activate();
                // Activate does not restore a minimized window, so its state is restored here.
                if (beamEqualizerView.WindowState == WindowState.Minimized)
                {
                    beamEqualizerView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                beamControlViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
