using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands

{
    /// <summary>
    /// Recalculates the FIR coefficients of all outputs of this beam, sends them temporarily and
    /// refreshes the plot.
    /// </summary>
    public class ShowBeamFIRFrequencyResponseCommand : ICommand
    {
        private BeamEqualizerViewModel beamEqualizerViewModel;

        public ShowBeamFIRFrequencyResponseCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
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
                var parentDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;
                var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                parentDevice.sendMessage(message);
                // Beam numbers start at 1 and the list index at 0, so Number 1 maps to Beams[0].
                foreach (var output in beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.Beams[beamEqualizerViewModel.BeamEqualizer.Parent.Number - 1].Outputs)
                {
                    // The coefficients are calculated first, so the send and the point update both
                    // use the new values.
                    output.Equalizer.calcFIRCoefficients();
                    output.Equalizer.sendFIRMessageTemp();
                    output.Equalizer.updateFirTransferFunctionPoints();
                }
                message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                parentDevice.sendMessage(message);
                parentDevice.RefreshModificationDateActivated = true;
                beamEqualizerViewModel.BeamEqualizer.updateFirTransferFunctionPoints();
                // The plot is marked consistent only after every output has been updated.
                beamEqualizerViewModel.BeamEqualizer.IsFIRPlotInconsistent = false;
                beamEqualizerViewModel.UpdatePlot();
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
