using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Recalculates the FIR coefficients, sends them to the device and redraws the response plot.
    /// </summary>
    public class ShowFIRFrequencyResponse : ICommand
    {
        private EqualizerViewModel equalizerViewModel;

        public ShowFIRFrequencyResponse(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Disabled while coefficients are protected. WPF requeries this through
            // CommandManager.RequerySuggested.
            return !equalizerViewModel.Equalizer.AreCoefficientsProtected;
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
                // The flag is cleared before the calculation, so it stays false even if a later
                // step throws.
                equalizerViewModel.Equalizer.IsFIRPlotInconsistent = false;
                equalizerViewModel.Equalizer.calcFIRCoefficients();
                // The device is reached through Equalizer.Parent.Parent.
                Device device = equalizerViewModel.Equalizer.Parent.Parent.getDevice();
                Message message = new Message(Message.MessageType.controlLEDTimer, false);
                device.sendMessage(message);
                // The FIR message is sent between LED timer false and true, the same bracketing as
                // the reset commands.
                equalizerViewModel.Equalizer.sendFIRMessageTemp();
                message = new Message(Message.MessageType.controlLEDTimer, true);
                device.sendMessage(message);
                equalizerViewModel.Equalizer.updateFirTransferFunctionPoints();
                equalizerViewModel.UpdatePlot();
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
