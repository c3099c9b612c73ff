/*
 * WPF command that deletes the equalizer's selected FIR filter after a Yes/No confirmation.
 * CanExecute and Execute both check that the selection is in FIRFilters, because Execute can also
 * be called directly. While the filter is removed, the device's LED timer is switched off with a
 * controlLEDTimer message carrying false, and switched on again with true once the list and
 * selection are updated. An exception from any step goes to the main view model's snackbar instead
 * of propagating.
 */
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Deletes the selected FIR filter of the equalizer. The FIR is recalculated and sent by
    /// ShowFIRFrequencyResponse.
    /// </summary>
    public class DeleteFIRFilterCommand : ICommand
    {
        /// <summary>
        /// Set once by the constructor; supplies the equalizer, the current selection and the main
        /// view model.
        /// </summary>
        readonly EqualizerViewModel equalizerViewModel;

        public DeleteFIRFilterCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Like adding, deleting is blocked while the coefficients are protected.
            return equalizerViewModel.Equalizer.FIRFilters.Contains(equalizerViewModel.SelectedFilter) && !equalizerViewModel.Equalizer.AreCoefficientsProtected;
        }

        /// <summary>
        /// Hooking into RequerySuggested lets WPF re-evaluate CanExecute when input or focus
        /// changes, so the button follows both the selection and the protection flag.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                if (equalizerViewModel.Equalizer.FIRFilters.Contains(equalizerViewModel.SelectedFilter))
                {
                    // Yes is the default button; any other answer leaves the filter in place.
                    if (MessageBox.Show(Resources.DeleteSelectedFilter, Resources.ConfirmDeletion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        Device device = equalizerViewModel.Equalizer.Parent.Parent.getDevice();

                        var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                        device.sendMessage(cmd);
                        // The list change marks the FIR plot as out of date.
                        equalizerViewModel.Equalizer.FIRFilters.Remove(equalizerViewModel.SelectedFilter);
                        // The view model's list is refreshed from the model list before the
                        // selection is cleared.
                        equalizerViewModel.updateFIRFiltersList();
                        // With a null selection, Contains fails, so the command stays disabled
                        // until another filter is picked.
                        equalizerViewModel.SelectedFilter = null;

                        cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                        device.sendMessage(cmd);
                    }
                }
                else
                    MessageBox.Show(Resources.NoFIRFilterSelected);
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
