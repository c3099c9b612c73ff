using LandeBex.Enums;
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Creates a template filter as an IIR filter on the equalizer and selects it.
    /// </summary>
    public class AddIIRFilterCommand : ICommand
    {
        EqualizerViewModel equalizerViewModel;

        public AddIIRFilterCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;

            
        }

        public bool CanExecute(object parameter)
        {
            // Unlike the FIR command, coefficient protection does not block adding IIR filters.
            return equalizerViewModel.Equalizer.hasUnusedIIRFilter();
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
                Filter filter = null;
                // The parameter must be a boxed TemplateFilterEnum; template values with no case
                // here leave filter null.
                TemplateFilterEnum templateFilterEnum = (TemplateFilterEnum)parameter;
                switch (templateFilterEnum)
                {
                    case TemplateFilterEnum.Lowpass:
                        filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Highpass:
                        filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Peak:
                        filter = new PeakFilter(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Notch:
                        filter = new NotchFilter(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.LowShelf:
                        filter = new LowShelf(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.HighShelf:
                        filter = new HighShelf(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                    case TemplateFilterEnum.Allpass:
                        filter = new Allpass(Filter.KindEnum.IIRFilter, equalizerViewModel.Equalizer);
                        break;
                }
                // The label is one-based and taken before the add, so the first filter is labelled
                // "1".
                int numberInFilterList = equalizerViewModel.Equalizer.IIRFilters.Count + 1;

                // The annotation is created but not stored or added to a plot in this method.
                SelectablePointAnnotation spa = new SelectablePointAnnotation(filter, equalizerViewModel)
                {
                    Size = 10,
                    Text = Convert.ToString(numberInFilterList),
                    Stroke = OxyColors.Black,
                    Fill = OxyColors.LightGray,
                    TextColor = OxyColors.DarkGray,
                    TextHorizontalAlignment = HorizontalAlignment.Center,
                    TextVerticalAlignment = VerticalAlignment.Middle,
                };


                equalizerViewModel.Equalizer.IIRFilters.Add(filter);
                // Refresh the list before setting SelectedIndexIIR so the index points at the new
                // entry.
                equalizerViewModel.updateIIRFiltersList();
                equalizerViewModel.SelectedFilter = filter;
                equalizerViewModel.SelectedIndexIIR = equalizerViewModel.Equalizer.IIRFilters.Count - 1;



            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
