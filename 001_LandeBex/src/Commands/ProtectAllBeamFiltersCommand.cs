using System.Windows;
using System.Windows.Input;
using LandeBex.ViewModels;

namespace LandeBex.Commands
{
    /// <summary>
    /// Marks every IIR and FIR beam filter of the beam equalizer as protected.
    /// </summary>
    public class ProtectAllBeamFiltersCommand : ICommand
    {
        readonly BeamEqualizerViewModel beamEqualizerViewModel;

        public ProtectAllBeamFiltersCommand(BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event System.EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            try
            {

                // The user gets a message when there is nothing to protect; otherwise both lists
                // are marked.
                if (beamEqualizerViewModel.BeamEqualizer.FIRFilters.Count == 0 && beamEqualizerViewModel.BeamEqualizer.IIRFilters.Count == 0)
                {
                    MessageBox.Show(Properties.Resources.NoFiltersToBeProtected);
                    return;
                }

                // Only the beam-level filters are flagged. Per-output child filters are not
                // touched here.
                foreach (var filter in beamEqualizerViewModel.BeamEqualizer.IIRFilters)
                {
                    filter.IsProtected = true;
                }

                foreach (var filter in beamEqualizerViewModel.BeamEqualizer.FIRFilters)
                {
                    filter.IsProtected = true;
                }
            }
            catch (System.Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
