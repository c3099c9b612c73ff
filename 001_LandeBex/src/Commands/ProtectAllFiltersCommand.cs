using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Marks every IIR and FIR filter of this equalizer as protected.
    /// </summary>
    public class ProtectAllFiltersCommand : ICommand
    {
        EqualizerViewModel equalizerViewModel;

        public ProtectAllFiltersCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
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

                // With no filters at all, the user is told instead of silently doing nothing.
                if (equalizerViewModel.Equalizer.FIRFilters.Count == 0 && equalizerViewModel.Equalizer.IIRFilters.Count == 0)
                {
                    MessageBox.Show(Properties.Resources.NoFiltersToBeProtected);
                    return;
                }

                // Filters that are already protected are set again; protection is never cleared
                // here.
                foreach (var filter in equalizerViewModel.Equalizer.IIRFilters)
                {
                    filter.IsProtected = true;
                }

                foreach (var filter in equalizerViewModel.Equalizer.FIRFilters)
                {
                    filter.IsProtected = true;
                }
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
