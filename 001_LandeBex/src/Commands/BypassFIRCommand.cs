using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Switches the FIR bypass of the equalizer, then recalculates and sends the FIR coefficients
    /// between LED timer messages.
    /// </summary>
    public class BypassFIRCommand : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public BypassFIRCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return !equalizerViewModel.Equalizer.Parent.Parent.getDevice().IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            Device device = equalizerViewModel.Equalizer.Parent.Parent.getDevice();
            try
            {
                device.IsBusy = true;
                // setFIRBypassed switches the LED timer off and on around the coefficients it sends;
                // the FIRBypassed change redraws the plot.
                equalizerViewModel.Equalizer.setFIRBypassed(!equalizerViewModel.Equalizer.FIRBypassed, true, false);
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
            finally
            {
                device.IsBusy = false;
            }
        }
    }
}
