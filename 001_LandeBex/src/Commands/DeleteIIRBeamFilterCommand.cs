using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Deletes the selected IIR beam filter together with the per-output filters it created.
    /// </summary>
    public class DeleteIIRBeamFilterCommand : ICommand
    {
        readonly BeamEqualizerViewModel beamEqualizerViewModel;

        public DeleteIIRBeamFilterCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Enabled only while the selection is one of this equalizer's IIR beam filters.
            return beamEqualizerViewModel.BeamEqualizer.IIRFilters.Contains(beamEqualizerViewModel.SelectedFilter);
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
                if (beamEqualizerViewModel.BeamEqualizer.IIRFilters.Contains(beamEqualizerViewModel.SelectedFilter))
                {
                    // Deletion needs explicit confirmation, and Yes is the default button.
                    if (MessageBox.Show(Resources.DeleteSelectedFilter, Resources.ConfirmDeletion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        var beamDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;

                        // The LED timer is switched off for the duration of the removal. If
                        // removal throws, it stays off.
                        var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                        beamDevice.sendMessage(cmd);
                        // Child filters are removed from their channel equalizers first; then
                        // removeIIRBeamFilter removes the beam filter, unlike the FIR path, which
                        // removes it from the list directly.
                        foreach (Filter output in beamEqualizerViewModel.SelectedFilter.Filters)
                            output.Parent.getChannel().Equalizer.IIRFilters.Remove(output);
                        beamEqualizerViewModel.BeamEqualizer.removeIIRBeamFilter(beamEqualizerViewModel.SelectedFilter);
                        beamEqualizerViewModel.updateIIRBeamFiltersList();

                        cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                        beamDevice.sendMessage(cmd);
                        // The device is flagged to refresh its modification date after the change.
                        beamDevice.RefreshModificationDateActivated = true;
                    }
                }
                else
                    MessageBox.Show(Resources.NoIIRFilterSelected);
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
