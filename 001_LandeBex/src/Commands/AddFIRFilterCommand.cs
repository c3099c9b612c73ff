using LandeBex.Enums;
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Creates a template filter as an FIR filter on the equalizer and selects it.
    /// </summary>
    public class AddFIRFilterCommand : ICommand
    {
        EqualizerViewModel equalizerViewModel;

        public AddFIRFilterCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled when no FIR slot is free or when the coefficients are protected, for
            // example after an imported coefficient file.
            return equalizerViewModel.Equalizer.hasUnusedFIRFilter() && !equalizerViewModel.Equalizer.AreCoefficientsProtected; 
        }

        public event EventHandler CanExecuteChanged
        {
            // Hooking RequerySuggested lets WPF re-evaluate CanExecute as slots are used up or
            // protection changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                Filter filter=null;
                // The parameter must be a boxed TemplateFilterEnum; any other type throws and ends
                // up in the snackbar.
                TemplateFilterEnum templateFilterEnum = (TemplateFilterEnum)parameter;
                // Allpass has no case here, so that value leaves filter null and a null entry is
                // added below.
                switch (templateFilterEnum)
                {
                    case TemplateFilterEnum.Lowpass:
                        filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Highpass:
                        filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Peak:
                        filter = new PeakFilter(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Notch:
                        filter = new NotchFilter(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.LowShelf:
                        filter = new LowShelf(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.HighShelf:
                        filter = new HighShelf(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.BrickLowpass:
                        filter = new BrickLowpass(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.BrickHighpass:
                        filter = new BrickHighpass(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.PeakPhase:
                        filter = new PeakPhaseFilter(Filter.KindEnum.FIRFilter, equalizerViewModel.Equalizer);
                        break;
                }
                equalizerViewModel.Equalizer.FIRFilters.Add(filter);
                // The list view is refreshed before selection so the new index exists when
                // SelectedIndexFIR is set.
                equalizerViewModel.updateFIRFiltersList();
                equalizerViewModel.SelectedFilter = filter;
                equalizerViewModel.SelectedIndexFIR = equalizerViewModel.Equalizer.FIRFilters.Count - 1;
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
