using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Deletes a beam of the current preset of the current beam device: the Beam passed as
    /// parameter, or the last one. One beam always stays. The outputs are split anew between the
    /// remaining beams, so every beam filter is rebuilt on the outputs its beam now has.
    /// </summary>
    public class DeleteBeamCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public DeleteBeamCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice is BeamDevice beamDevice && !beamDevice.IsBusy && beamDevice.CurrentPreset.BeamParameters.Beams.Count > 1;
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
                Beam beamToDelete = parameter as Beam ?? beamParameters.Beams.Last();
                // Deletion needs explicit confirmation, and Yes is the default button.
                if (MessageBox.Show(Resources.AreYouSure, Resources.DeleteBeam, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                    beamDevice.sendMessage(cmd);
                    // The channel filters of every beam go first, those of the deleted beam with
                    // them; the remaining beam filters keep their settings to be built again from.
                    beamParameters.resetBeamFilters();
                    // Removing splits the outputs anew and updates delays, gains and plots.
                    Application.Current.Dispatcher.Invoke(() => beamParameters.Beams.Remove(beamToDelete));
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
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
