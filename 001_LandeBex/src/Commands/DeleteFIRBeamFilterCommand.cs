using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Deletes the selected FIR beam filter together with the per-output filters it created.
    /// </summary>
    public class DeleteFIRBeamFilterCommand : ICommand
    {
        readonly BeamEqualizerViewModel beamEqualizerViewModel;

        public DeleteFIRBeamFilterCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Enabled only while the selection is one of this equalizer's FIR beam filters.
            return beamEqualizerViewModel.BeamEqualizer.FIRFilters.Contains(beamEqualizerViewModel.SelectedFilter);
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
                if (beamEqualizerViewModel.BeamEqualizer.FIRFilters.Contains(beamEqualizerViewModel.SelectedFilter))
                {
                    // Deletion needs explicit confirmation, and Yes is the default button.
                    if (MessageBox.Show(Resources.DeleteSelectedFilter, Resources.ConfirmDeletion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        var beamDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;

                        // The device LED timer is switched off while the filters are removed and
                        // switched back on afterwards. An exception in between skips the
                        // re-enable.
                        var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                        beamDevice.sendMessage(cmd);
                        // Each child filter is removed from the equalizer of the channel that owns
                        // it, before the beam filter itself is removed.
                        foreach (Filter output in beamEqualizerViewModel.SelectedFilter.Filters)
                            output.Parent.getChannel().Equalizer.FIRFilters.Remove(output);
                        beamEqualizerViewModel.BeamEqualizer.FIRFilters.Remove(beamEqualizerViewModel.SelectedFilter);
                        beamEqualizerViewModel.updateFIRBeamFiltersList();

                        cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                        beamDevice.sendMessage(cmd);
                        // The device is flagged to refresh its modification date after the change.
                        beamDevice.RefreshModificationDateActivated = true;
                    }
                }
                else
                    MessageBox.Show(Resources.NoFIRFilterSelected);
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
