using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Adds a beam to the current preset of the current beam device, up to the NumberOfBeams of
    /// its data sheet. The outputs are split anew between the beams, so every beam filter is
    /// rebuilt on the outputs its beam now has.
    /// </summary>
    public class AddBeamCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public AddBeamCommand(MainViewModel mainViewModel)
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
                BeamParameters beamParameters = beamDevice.CurrentPreset.BeamParameters;
                if (beamParameters.Beams.Count >= (beamDevice.DataSheet as BeamDataSheet).NumberOfBeams)
                {
                    MessageBox.Show(Resources.MaximalNumberOfBeamsExhausted, Resources.AddBeam, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                beamDevice.sendMessage(cmd);
                // The channel filters go first; the beam filters keep their settings to be built
                // again from.
                beamParameters.resetBeamFilters();
                // Adding splits the outputs anew and updates delays, gains and plots.
                Application.Current.Dispatcher.Invoke(() => beamParameters.Beams.Add(new Beam(beamParameters)));
                foreach (Beam beam in beamParameters.Beams)
                {
                    foreach (BeamFilter beamFilter in beam.BeamEqualizer.IIRFilters)
                        beamFilter.Filters.Clear();
                    foreach (BeamFilter beamFilter in beam.BeamEqualizer.FIRFilters)
                        beamFilter.Filters.Clear();
                }
                beamParameters.updateBeamFilters();

                cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                beamDevice.sendMessage(cmd);
                beamDevice.RefreshModificationDateActivated = true;
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
