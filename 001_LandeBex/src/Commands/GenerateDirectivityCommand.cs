/*
 * Builds a directivity table for a beam device from a measurement text file and saves it as text.
 * Execute asks for the input file and reads it in blocks. Each block starts with a line beginning
 * "Param_Coord_x3" and holds rows of frequency, real and imaginary columns. Every block is
 * resampled onto the device's own frequency grid through interpolateValue, which uses
 * FindClosestIndex to find the nearest measured point. interpolateValue divides by
 * frequencyStepSize, which Execute sets from the first block before any interpolation runs. The
 * output is one header row of grid frequencies and one row per block, written wherever the save
 * dialog points.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using MaterialDesignThemes.Wpf.Enums;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    public class GenerateDirectivityCommand : ICommand
    {
        #region Variables and Properties

        private MainViewModel mainViewModel;
        private string txBufferPath;
        /// <summary>
        /// Spacing of the measured frequencies, set from the first complete block in Execute and
        /// used by interpolateValue as its divisor, so it must be set before interpolateValue is
        /// called.
        /// </summary>
        private double frequencyStepSize;

        #endregion Variables and Properties

        #region Constructor

        public GenerateDirectivityCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        #endregion Constructor

        #region Methods

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Tied to WPF's CommandManager, so handlers are re-queried on RequerySuggested; with
        /// CanExecute always true the answer does not change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The block and row counts come from a BeamDataSheet, so for any other device the
            // command returns without showing a dialog.
            if (!(mainViewModel.CurrentDevice is BeamDevice))
                return;

            BeamDevice device = mainViewModel.CurrentDevice as BeamDevice;

            OpenFileDialog openFileDialog =
                    new OpenFileDialog()
                    {
                        Title = "Vertical Directivity",
                        DefaultExt = ".txt",
                        Filter = "Vertical Directivity-File (.txt)|*.txt"
                    };

            // ShowDialog returns a nullable bool; a cancelled or closed dialog (false or null)
            // ends the command.
            switch (openFileDialog.ShowDialog())
            {
                case true:
                    try
                    {
                        // Opening the file here only tests that it can be opened: on an exception
                        // the message is shown in an error box and the command ends. The lines
                        // themselves are read by the loop below.
                        StreamReader reader = new StreamReader(openFileDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ein Fehler ist aufgetreten (" + ex.Message + ").", "Fehler!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    break;

                default:
                    return;
            }

            txBufferPath = openFileDialog.FileName;

            // Holds the target frequency grid: FrequencySteps values from FrequencyLowValue upward
            // in FrequencyStepSize steps. For example, low 20, step 10 and 3 steps give 20, 30,
            // 40.
            int[] xAngles = new int[device.FrequencySteps];

            for (int i = 0; i < xAngles.Length; i++)
            {
                xAngles[i] = device.FrequencyLowValue + (device.FrequencyStepSize * i);
            }

            // Parsing state: dataAllocationStarted is set by a header and cleared when a block is
            // full, internevar counts the rows of the current block, internFrequency keeps the
            // first block's frequencies, internData the current block's values, and internArray
            // one interpolated row per block.
            bool dataAllocationStarted = false;
            int internevar = 0;
            int internDataCount = (device.DataSheet as BeamDataSheet).DirectivityDataCount;
            int internAngleCount = (device.DataSheet as BeamDataSheet).DirectivityAngleCount;
            double[] internFrequency = new double[internDataCount];
            Complex[] internData = new Complex[internDataCount];
            Complex[,] internArray = new Complex[internAngleCount, xAngles.Length];
            // From here the variable is the index of the current angle block, and at the end that
            // of the last one. It starts at -1 so that the first "Param_Coord_x3" header makes it 0.
            internAngleCount = -1;
            string matchTag = "Param_Coord_x3";


            frequencyStepSize = (internFrequency.Last() - internFrequency.First()) / internFrequency.Count();

            foreach (string line in File.ReadLines(txBufferPath))
            {
                // Only the first 14 characters are compared, so a header may carry more text after
                // the tag; shorter lines are compared whole and never match.
                string token = line.Length >= matchTag.Length ? line.Substring(0, matchTag.Length) : line;

                if (token == matchTag)
                {
                    dataAllocationStarted = true;
                    internAngleCount++;
                }
                else if (internevar < internDataCount && dataAllocationStarted && internAngleCount < (device.DataSheet as BeamDataSheet).DirectivityAngleCount)
                {
                    // Rows count only after a header, until the block holds DirectivityDataCount
                    // rows, and only for blocks within DirectivityAngleCount; other lines are
                    // skipped. Space-separated columns are frequency, real and imaginary, parsed
                    // with en-GB so the decimal mark is a dot.
                    string[] splitted = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Frequencies are kept from the first block only; later blocks are taken as
                    // values on those same frequencies.
                    if (internAngleCount == 0)
                    {
                        internFrequency[internevar] = Convert.ToDouble(splitted[0], System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                    }
                    internData[internevar] = new Complex(Convert.ToDouble(splitted[1], System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")), Convert.ToDouble(splitted[2], System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
                    internevar++;
                }

                // The full-block check runs after every line, so the last data row of a block
                // triggers the step size and the interpolation in the same pass.
                if (internevar == internDataCount)
                {
                    if (internAngleCount == 0)
                    {
                        // Step size = (last − first) / (count − 1). For example, 20 to 20000 over
                        // 1000 points gives 20.
                        frequencyStepSize = (internFrequency.Last() - internFrequency.First()) / (internFrequency.Count() - 1);
                    }
                    // Clearing both makes the following rows wait for the next header.
                    internevar = 0;
                    dataAllocationStarted = false;
                    // interpoliere die Werte
                    for (int j = 0; j < xAngles.Length; j++)
                    {
                        internArray[internAngleCount, j] = interpolateValue(xAngles[j], internFrequency, internData);
                    }
                }
            }

            string outListString = "";
            string divider = "#.0##";
            string phaser = "+#.###;-#.###;+0";
            string[] dataArray = new string[xAngles.Length];
            // First output row: the grid frequencies separated by spaces.
            outListString += String.Join(" ", xAngles.Select(p => p.ToString()).ToArray()) + "\n";

            // Rows run up to the last block index reached, so a block whose rows were not all read
            // is written from its default zero values.
            for (int ii = 0; ii <= internAngleCount; ii++)
            {
                for (int jj = 0; jj < xAngles.Length; jj++)
                {
                    // Each cell is the magnitude rounded to 3 places followed directly by the
                    // signed imaginary part. For example, magnitude 2 and imaginary −0.5 give
                    // "2.0-.5", since a '#' digit drops a leading zero.
                    dataArray[jj] = Math.Round(internArray[ii, jj].Magnitude, 3).ToString(divider, CultureInfo.InvariantCulture) + Math.Round(internArray[ii, jj].Imaginary, 3).ToString(phaser, CultureInfo.InvariantCulture);
                }
                outListString += String.Join(" ", dataArray);

                // No newline after the last row, so the text does not end with an empty line.
                if (ii != internAngleCount)
                    outListString += "\n";
            }

            SaveFileDialog saveFileDialog =
                    new SaveFileDialog()
                    {
                        DefaultExt = ".txt",
                        Filter = "Directivity (.txt)|*.txt"
                    };

            // Cancelling the save dialog writes nothing and shows SavingNotSuccessful.
            switch (saveFileDialog.ShowDialog())
            {
                case true:
                    System.IO.File.WriteAllText(saveFileDialog.FileName, outListString);
                    mainViewModel.snackbarMessage(Properties.Resources.SavingSuccessful);
                    break;

                default:
                    MessageBox.Show(Properties.Resources.SavingNotSuccessful);
                    break;
            }
        }

        /// <summary>
        /// Interpolates linearly from the point below the target toward the next one. The fraction
        /// is taken as distance over frequencyStepSize, not over the gap between the two points, so
        /// evenly spaced frequencies are assumed.
        /// </summary>
        public Complex interpolateValue(int targetFrequency, double[] rawFrequencyVector, Complex[] decimateArray)
        {
            // This finds the nearest measured frequency and steps back one index when that
            // frequency is above the target, so the index is the point just below the target. A
            // target below the first point extrapolates from the first two.
            var closestElement = FindClosestIndex<double, double>(targetFrequency,
                                                                                     rawFrequencyVector,
                                                                                     (target, element) => Math.Abs(target - element));
            // For example, with frequencies 20, 40, 60 and target 50, both 40 and 60 are 10 away;
            // the first (index 1) wins, and 50 − 40 ≥ 0 keeps it.
            if (targetFrequency - rawFrequencyVector[closestElement] < 0 && closestElement > 0)
                closestElement--;

            Complex lowerValue = decimateArray[closestElement];
            // At the last point the upper value equals the lower one, so targets above the last
            // frequency return that last value unchanged.
            Complex upperValue = decimateArray[((closestElement + 1) < decimateArray.Length) ? (closestElement + 1) : closestElement];

            // Continuing the example with step 20: lower + (upper − lower) × 10/20, the midpoint
            // between the values at 40 and 60.
            return lowerValue + (upperValue - lowerValue) * (Complex)((targetFrequency - rawFrequencyVector[closestElement]) / frequencyStepSize);
        }

        /// <summary>
        /// Returns the index of the element with the smallest distance, or -1 for an empty
        /// sequence. Ties keep the earlier index because only a strictly smaller distance replaces
        /// it. When earlyTermination is given, the scan stops as soon as the best distance so far
        /// satisfies it.
        /// </summary>
        public static int FindClosestIndex<T, U>(T target, IEnumerable<T> elements, Func<T, T, U> distanceCalculator, Func<U, bool> earlyTermination = null) where U : IComparable<U>
        {
            U closestDistance = default(U);
            var closestIndex = -1;
            using (var enumerator = elements.GetEnumerator())
            {
                for (var i = 0; enumerator.MoveNext(); i++)
                {
                    // The calculator is called with the element first and the target second.
                    var elementDistance = distanceCalculator(enumerator.Current, target);
                    if (closestIndex == -1 || closestDistance.CompareTo(elementDistance) > 0)
                    {
                        closestDistance = elementDistance;
                        closestIndex = i;
                    }

                    if (earlyTermination != null && earlyTermination(closestDistance))
                        break;
                }
            }
            return closestIndex;
        }

        #endregion Methods
    }
}
