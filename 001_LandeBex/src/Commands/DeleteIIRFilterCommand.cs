/*
 * WPF command that removes the equalizer's selected IIR filter after a Yes/No confirmation. It
 * goes through the equalizer's removeIIRFilter instead of editing the list directly. Unlike the
 * FIR delete, CanExecute checks only that the selection is one of this equalizer's IIR filters and
 * does not check coefficient protection. The device's LED timer is switched off before the removal
 * and on again after the list and selection are updated, and exceptions end up in the main view
 * model's snackbar.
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
    /// Deletes the selected IIR filter of the equalizer and frees its biquad slots.
    /// </summary>
    public class DeleteIIRFilterCommand : ICommand
    {
        readonly EqualizerViewModel equalizerViewModel;

        public DeleteIIRFilterCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // Enabled only while the selection is one of this equalizer's IIR filters.
            return equalizerViewModel.Equalizer.IIRFilters.Contains(equalizerViewModel.SelectedFilter);
        }

        /// <summary>
        /// RequerySuggested makes WPF re-query CanExecute, so the button follows the selection.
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
                // This check is repeated because Execute can run without CanExecute; a null or
                // foreign selection shows a message instead.
                if (equalizerViewModel.Equalizer.IIRFilters.Contains(equalizerViewModel.SelectedFilter))
                {
                    if (MessageBox.Show(Resources.DeleteSelectedFilter, Resources.ConfirmDeletion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        Device device = equalizerViewModel.Equalizer.Parent.Parent.getDevice();

                        var cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                        device.sendMessage(cmd);
                        // removeIIRFilter deactivates the filter first, which clears its biquad on
                        // the device.
                        equalizerViewModel.Equalizer.removeIIRFilter(equalizerViewModel.SelectedFilter);
                        equalizerViewModel.updateIIRFiltersList();
                        // Clearing the selection disables the command until the user picks another
                        // filter.
                        equalizerViewModel.SelectedFilter = null;

                        cmd = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                        device.sendMessage(cmd);
                    }
                }
                else
                    MessageBox.Show(Resources.NoIIRFilterSelected);
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
