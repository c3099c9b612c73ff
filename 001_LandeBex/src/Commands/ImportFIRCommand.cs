using LandeBex.Enums;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Imports one FIR coefficient file per beam output, then one file of steering delays.
    /// </summary>
    public class ImportFIRCommand : ICommand
    {
        MainViewModel mainViewModel;

        public ImportFIRCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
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
            // Only beam devices have per-output FIR files and angle delays; other devices are
            // ignored.
            if (!(mainViewModel.CurrentDevice is BeamDevice))
            {
                return;
            }
            BeamDevice beam = mainViewModel.CurrentDevice as BeamDevice;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = ".txt";
            openFileDialog1.Filter = "FIR (.txt)|*.txt";
            openFileDialog1.Multiselect = true;

            // The user must pick exactly one file per output, otherwise nothing is imported.
            if (openFileDialog1.ShowDialog() == false || openFileDialog1.FileNames.Length != beam.DataSheet.NumberOfOutputs)
                return;

            string[] filenames = new string[beam.DataSheet.NumberOfOutputs];

            try
            {
                foreach (string filename in openFileDialog1.FileNames)
                {
                    // File names must be "FIR_" followed by a one-based output number, e.g.
                    // "FIR_3.txt" fills filenames[2]. Any other name makes the conversion throw.
                    int number = Convert.ToInt16(Path.GetFileNameWithoutExtension(filename).Substring("FIR_".Length));
                    filenames[number - 1] = filename;
                }

                foreach (Output output in beam.CurrentPreset.Outputs)
                {
                    // Clearing the collection runs on the UI thread because bound views observe
                    // it.
                    App.Current.Dispatcher.Invoke(new Action(() => output.Equalizer.FIRFilters.Clear()));
                    // The FIR stage stays bypassed until the coefficients for this output have
                    // been loaded.
                    output.Equalizer.setFIRBypassed(true, true, false);

                    string filename = filenames[output.Number - 1];
                    output.Equalizer.CoefficientPath = Path.GetFileNameWithoutExtension(filename);
                    double[] fir_coefficients = new double[beam.DataSheet.NumberOfFIRFilterTaps];

                    using (TextReader reader = File.OpenText(filename))
                    {
                        string text;
                        // Fixed separators make "0.125" parse the same under any system culture.
                        NumberFormatInfo provider = new NumberFormatInfo();
                        provider.NumberGroupSeparator = ",";
                        provider.NumberDecimalSeparator = ".";

                        int id = 0;
                        // A file with more lines than NumberOfFIRFilterTaps overflows the array
                        // and throws. Shorter files leave the rest of the array at zero.
                        while ((text = reader.ReadLine()) != null)
                        {
                            double value = double.Parse(text, provider);
                            fir_coefficients[id] = value;
                            id++;
                        }
                        reader.Close();
                    }
                    int firNumberExpected = output.Equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps;
                    // The array is sized from the data sheet, so this compares two data sheet
                    // values rather than the number of lines read.
                    if (firNumberExpected != fir_coefficients.Length)
                    {
                        System.Windows.MessageBox.Show(String.Format(Properties.Resources.ErrorNumberOfCoefficients, firNumberExpected), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }


                    output.Equalizer.setFIRBypassed(false, true, false);
                    // Each output gets its own array, kept as protected arbitrary taps (as
                    // LoadFIRCommand does), so later FIR calculations keep them.
                    output.Equalizer.ProtectedFirCoefficients = fir_coefficients;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }

            

            // A second dialog asks for the delay file even after the FIR import has failed.
            openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = ".txt";
            openFileDialog1.Filter = "Text (.txt)|*.txt";
            if (openFileDialog1.ShowDialog() == false)
                return;
            double[] delays = new double[beam.DataSheet.NumberOfOutputs];

            try
            {
                using (TextReader reader = File.OpenText(openFileDialog1.FileName))
                {
                    string text;
                    NumberFormatInfo provider = new NumberFormatInfo();
                    provider.NumberGroupSeparator = ",";
                    provider.NumberDecimalSeparator = ".";

                    // One delay per line, one line per output. Extra lines throw.
                    int id = 0;
                    while ((text = reader.ReadLine()) != null)
                    {
                        double value = double.Parse(text, provider);
                        delays[id] = value;
                        id++;
                    }
                    reader.Close();
                }
                beam.CurrentPreset.AngleDelays = delays;
                beam.updatePlotsAsync();

                mainViewModel.snackbarMessage(Properties.Resources.LoadingSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Success);
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
