using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Switches the IIR bypass of the equalizer and sends the unit or the real biquads. The plain
    /// IIRBypassed setter sends nothing, so the bypass toggle goes through this command.
    /// </summary>
    public class BypassIIRCommand : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public BypassIIRCommand(EqualizerViewModel equalizerViewModel)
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
                // setIIRBypassed switches the LED timer off and on around the biquads it sends; the
                // IIRBypassed change redraws the plot.
                equalizerViewModel.Equalizer.setIIRBypassed(!equalizerViewModel.Equalizer.IIRBypassed, true, false);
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
