using LandeBex.Enums;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Creates a template filter as an FIR beam filter, with one real filter on every output of
    /// the beam, and selects it.
    /// </summary>
    public class AddFIRBeamFilterCommand : ICommand
    {
        readonly BeamEqualizerViewModel beamEqualizerViewModel;

        public AddFIRBeamFilterCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return beamEqualizerViewModel.BeamEqualizer.hasUnusedFIRBeamFilter();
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
                // The parameter must be a boxed TemplateFilterEnum; BeamFilter turns types it has
                // no case for into a notch filter.
                TemplateFilterEnum templateFilterEnum = (TemplateFilterEnum)parameter;
                var beamDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;

                var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                beamDevice.sendMessage(cmd);
                BeamFilter beamFilter = new BeamFilter(Filter.KindEnum.FIRFilter, templateFilterEnum, beamEqualizerViewModel.BeamEqualizer, true);
                // The list change marks the FIR plot as out of date until the FIR is recalculated.
                beamEqualizerViewModel.BeamEqualizer.FIRFilters.Add(beamFilter);
                // Refresh the list before setting SelectedIndexFIR so the index points at the new
                // entry.
                beamEqualizerViewModel.updateFIRBeamFiltersList();
                beamEqualizerViewModel.SelectedFilter = beamFilter;
                beamEqualizerViewModel.SelectedIndexFIR = beamEqualizerViewModel.BeamEqualizer.FIRFilters.Count - 1;

                cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                beamDevice.sendMessage(cmd);
                beamDevice.RefreshModificationDateActivated = true;
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
