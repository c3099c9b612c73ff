using LandeBex.Models;
using System;
using System.Windows;
using System.Windows.Input;
using LandeBex.ViewModels;

namespace LandeBex.Commands
{
    /// <summary>
    /// Resets every filter of one beam equalizer after the user confirms, then rebuilds the filter
    /// lists and the plot.
    /// </summary>
    public class ResetBeamEqualizerCommand : ICommand
    {
        private BeamEqualizerViewModel beamEqualizerViewModel;

        public ResetBeamEqualizerCommand(BeamEqualizerViewModel beamEqualizerViewModel)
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
                if (MessageBox.Show(Properties.Resources.WarningOverwriteFilters, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    // The device is reached through the equalizer's beam parameters and its
                    // preset. Any missing link throws, and the catch reports it.
                    var parentDevice = beamEqualizerViewModel.BeamEqualizer.Parent.BeamParameters.BeamPreset.Parent;
                    // The LED timer is off while the filters are reset and the lists are rebuilt,
                    // and is switched on again afterwards.
                    var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                    parentDevice.sendMessage(message);
                    beamEqualizerViewModel.BeamEqualizer.Reset(true);
                    // The selection is cleared before the lists are rebuilt, so no removed filter
                    // stays selected.
                    beamEqualizerViewModel.SelectedFilter = null;
                    beamEqualizerViewModel.updateIIRBeamFiltersList();
                    beamEqualizerViewModel.updateFIRBeamFiltersList();
                    message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                    parentDevice.sendMessage(message);
                    parentDevice.RefreshModificationDateActivated = true;
                    beamEqualizerViewModel.UpdatePlot();
                    beamEqualizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
