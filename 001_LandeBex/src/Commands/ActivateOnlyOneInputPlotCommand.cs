using LandeBex.Models;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Shows only this input in the input plot by switching the plot of every other input of the
    /// device off.
    /// </summary>
    public class ActivateOnlyOneInputPlotCommand : ICommand
    {
        private Input input;

        public ActivateOnlyOneInputPlotCommand(Input input)
        {
            this.input = input;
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
            Device device = this.input.Parent.getDevice();
            try
            {
                // Each change raises PlotActivated, and the input strips redraw the input plot.
                foreach (Input i in device.GetInputs())
                {
                    i.PlotActivated = (i == this.input);
                }
            }
            catch (Exception e)
            {
                device.mainViewModel.snackbarMessage(e);
            }
        }
    }
}
