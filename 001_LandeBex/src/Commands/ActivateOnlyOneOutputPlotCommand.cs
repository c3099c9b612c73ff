using LandeBex.Models;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Shows only this output in the output plot by switching the plot of every other output of the
    /// device off.
    /// </summary>
    public class ActivateOnlyOneOutputPlotCommand : ICommand
    {
        private Output output;

        public ActivateOnlyOneOutputPlotCommand(Output output)
        {
            this.output = output;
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
            Device device = this.output.Parent.getDevice();
            try
            {
                // Each change raises PlotActivated, and the output strips of a MultiDevice redraw the
                // output plot.
                foreach (Output o in device.GetOutputs())
                {
                    o.PlotActivated = (o == this.output);
                }
            }
            catch (Exception e)
            {
                device.mainViewModel.snackbarMessage(e);
            }
        }
    }
}
