/*
 * Loads FIR filter coefficients, one number per line, from a text file into the view model's
 * equalizer. Execute reads the file into an array sized by the data sheet's tap count and rejects
 * it unless the line count matches. Only then does it clear the FIR filters on the UI thread and
 * record the file name. It then stores the coefficients as protected ones between two
 * controlLEDTimer messages to the device. Any exception from reading or updating is reported in
 * the snackbar.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    public class LoadFIRCommand : ICommand
    {
        #region Private Variables and Properties

        private EqualizerViewModel equalizerViewModel;

        #endregion Private Variables and Properties

        #region Constructor

        public LoadFIRCommand(EqualizerViewModel equalizerViewModel)
        {
            this.equalizerViewModel = equalizerViewModel;
        }

        #endregion Constructor

        #region Methods

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The accessors ignore handlers, so the event is never raised; CanExecute is constant
        /// anyway.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }


        public void Execute(object parameter)
        {
            OpenFileDialog openFileDialog =
                new OpenFileDialog()
                {
                    DefaultExt = ".txt",
                    Filter = "Text (.txt)|*.txt"
                };

            // A cancelled dialog ends the command before the device or data sheet is touched.
            switch (openFileDialog.ShowDialog())
            {
                case true:

                    break;

                default:
                    return;
            }

            Device device = equalizerViewModel.Equalizer.Parent.Parent.getDevice();
            int numberOfFIRTaps = equalizerViewModel.Equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps;
            // Sized by the data sheet's tap count; each line of the file fills one slot.
            double[] FIRCoeffs = new double[numberOfFIRTaps];

            try
            {
                string filename = openFileDialog.FileName;

                int lineCounter = 0;

                using (TextReader reader = File.OpenText(filename))
                {
                    string line;
                    // Dot as the decimal mark and comma for grouping: with double.Parse's default
                    // styles "1,000.5" reads as 1000.5. An empty or non-numeric line throws, and
                    // the catch below reports it.
                    NumberFormatInfo provider = new NumberFormatInfo();
                    provider.NumberGroupSeparator = ",";
                    provider.NumberDecimalSeparator = ".";

                    while ((line = reader.ReadLine()) != null)
                    {
                        double d = double.Parse(line, provider);

                        // A file with more lines than taps throws here once the index passes the
                        // array's end, which the catch reports in the snackbar.
                        FIRCoeffs[lineCounter] = d;

                        lineCounter++;
                    }
                    reader.Close();
                }

                // A file that is too short is rejected. Only after this are the existing FIR
                // filters cleared and CoefficientPath changed.
                if (numberOfFIRTaps != lineCounter)
                {
                    System.Windows.MessageBox.Show(string.Format(Properties.Resources.ErrorNumberOfCoefficients, numberOfFIRTaps), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Invoke runs the clear on the application's UI thread and waits for it to finish
                // before continuing.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate ()
                {
                    if (equalizerViewModel.Equalizer.FIRFilters.Count > 0)
                        equalizerViewModel.Equalizer.FIRFilters.Clear();
                }));

                equalizerViewModel.Equalizer.CoefficientPath = Path.GetFileNameWithoutExtension(openFileDialog.FileName);

                // The coefficient update is bracketed by controlLEDTimer messages carrying false
                // and then true.
                Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                device.sendMessage(msg);

                equalizerViewModel.Equalizer.ProtectedFirCoefficients = FIRCoeffs;
                equalizerViewModel.Equalizer.AreCoefficientsProtected = true;

                // The text is built from FirCoefficients after the protected array is set, with
                // each value converted in the current culture and followed by a newline.
                equalizerViewModel.Equalizer.FirCoefficientsString = String.Join(String.Empty, equalizerViewModel.Equalizer.FirCoefficients.Select(coeff => Convert.ToString(coeff) + "\n"));

                msg = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                device.sendMessage(msg);

                equalizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.LoadingSuccessful);
            }
            catch (Exception e)
            {
                equalizerViewModel.MainViewModel.snackbarMessage(e);
            }
        }

        #endregion Methods
    }
}
