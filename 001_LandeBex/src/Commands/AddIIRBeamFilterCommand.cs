using LandeBex.Enums;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Creates a template filter as an IIR beam filter, with one real filter on every output of
    /// the beam, and selects it.
    /// </summary>
    public class AddIIRBeamFilterCommand : ICommand
    {
        readonly BeamEqualizerViewModel beamEqualizerViewModel;

        public AddIIRBeamFilterCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // The BeamFilter constructor claims a slot and throws when none is free.
            return beamEqualizerViewModel.BeamEqualizer.hasUnusedIIRBeamFilter();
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
                BeamFilter beamFilter = new BeamFilter(Filter.KindEnum.IIRFilter, templateFilterEnum, beamEqualizerViewModel.BeamEqualizer, true);
                beamEqualizerViewModel.BeamEqualizer.IIRFilters.Add(beamFilter);
                // Refresh the list before setting SelectedIndexIIR so the index points at the new
                // entry.
                beamEqualizerViewModel.updateIIRBeamFiltersList();
                beamEqualizerViewModel.SelectedFilter = beamFilter;
                beamEqualizerViewModel.SelectedIndexIIR = beamEqualizerViewModel.BeamEqualizer.IIRFilters.Count - 1;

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
