using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Writes the beam equalizer to a .beq file through XmlWriterWrapper.
    /// </summary>
    public class SaveBeamEqualizerCommand : ICommand
    {
        private BeamEqualizer currentBeamEqualizer;
        private BeamEqualizerViewModel beamEqualizerViewModel;

        /// <summary>
        /// The equalizer is captured here, so the command always saves this instance, even if the
        /// view model later shows another one.
        /// </summary>
        public SaveBeamEqualizerCommand(BeamEqualizer currentBeamEqualizer, BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.currentBeamEqualizer = currentBeamEqualizer;
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        /// <summary>
        /// Enabled only when at least one IIR or FIR filter exists. CommandManager requeries the
        /// state.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return (currentBeamEqualizer.IIRFilters.Count > 0 || currentBeamEqualizer.FIRFilters.Count > 0);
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
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".beq";
                saveFileDialog.Filter = "Beam Equalizer (.beq)|*.beq";
                // ShowDialog returns false or null when the user cancels. Both count as not saved
                // and are shown as an error box.
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    XmlWriterWrapper.saveToFile(currentBeamEqualizer, fileName);
                    beamEqualizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.SavingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.SavingNotSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                beamEqualizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }
    }
}
