/*
 * Reads datasheets.dsxml, shipped beside the test binaries, with Serializer.DeSerializeObject and
 * checks its content. The tests check that device types are unique, that each per-output list has
 * NumberOfOutputs entries and that each sheet's firmware is 1.1.0. They also check that beam
 * sheets point at directivity files of the right shape and that a save and reload through
 * Serializer.SerializeObject describes the same sheets. Each test gets its own fresh list from
 * Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LandeBex.Misc;
using LandeBex.Models;
using Xunit;

namespace LandeBex.Tests
{
    /// <summary>
    /// The data sheets shipped next to LandeBex.exe, read as MainViewModel.loadDataSheets reads them.
    /// </summary>
    public class DataSheetFileTests
    {
        /// <summary>
        /// BaseDirectory is the folder the test assembly was loaded from, so the datasheets folder
        /// has to be copied to the build output for these tests to find it.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        private static List<DataSheet> Load()
        {
            return Serializer.DeSerializeObject<List<DataSheet>>(Path.Combine(Folder, "datasheets", "datasheets.dsxml"));
        }

        [Fact]
        public void ShippedSheetsLoadWithTheirPerOutputListsAndLatestVersion()
        {
            List<DataSheet> sheets = Load();
            // Comparing the total with the count of distinct device types catches a duplicate:
            // three sheets with two types gives 3 against 2.
            Assert.Equal(sheets.Count, sheets.Select(s => s.DeviceType).Distinct().Count());
            Assert.Equal(2, Assert.IsType<MultiDataSheet>(sheets.Single(s => s.DeviceType == "hd P12")).NumberOfInputs);
            foreach (DataSheet sheet in sheets)
            {
                // The per-output strings are parsed only when NumberOfOutputs was read before them.
                Assert.Equal(sheet.NumberOfOutputs, sheet.RMSVoltageMax.Count);
                Assert.Equal(sheet.NumberOfOutputs, sheet.PeakVoltageMax.Count);
                Assert.Equal(sheet.NumberOfOutputs, sheet.MaxCurrentLevel.Count);
                Assert.Equal(sheet.NumberOfOutputs, sheet.DefaultOutputNames.Count);
                Assert.Equal(new Version(1, 1, 0), (Version)sheet.LatestFirmwareVersion);
            }
        }

        [Fact]
        public void BeamSheetsPointAtDirectivityDataOfTheirAngleCount()
        {
            List<BeamDataSheet> beams = Load().OfType<BeamDataSheet>().ToList();
            Assert.NotEmpty(beams);
            foreach (BeamDataSheet sheet in beams)
            {
                // BeamDevice.readDirectivity: frequencies, sensitivity, then one line per angle, each
                // with its 1000 frequency steps.
                string[] lines = File.ReadAllLines(Path.Combine(Folder, sheet.DirectivityPath));
                // Two header lines plus one line per angle: a sheet with 36 angles needs a file of
                // 38 lines.
                Assert.Equal(sheet.DirectivityAngleCount + 2, lines.Length);
                // The split is on single spaces, so a doubled or trailing space adds an empty
                // field and the count is no longer 1000.
                Assert.All(lines, line => Assert.Equal(1000, line.Split(' ').Length));
            }
        }

        [Fact]
        public void SavedSheetsLoadBackTheSame()
        {
            // SaveDataSheetsCommand writes with Serializer.SerializeObject.
            List<DataSheet> sheets = Load();
            string saved = Path.GetTempFileName();
            Serializer.SerializeObject(sheets, saved);
            List<DataSheet> back = Serializer.DeSerializeObject<List<DataSheet>>(saved);
            File.Delete(saved);
            // Comparing string descriptions avoids relying on DataSheet equality. Each description
            // covers the type, device type, RMS limits, firmware and, for beam sheets, the
            // directivity path.
            Assert.Equal(sheets.Select(Describe), back.Select(Describe));
        }

        private static string Describe(DataSheet sheet)
        {
            // For a sheet that is not a BeamDataSheet the ?. gives null, which string
            // concatenation treats as empty, so the description ends with the separator.
            return sheet.GetType().Name + "|" + sheet.DeviceType + "|" + string.Join(";", sheet.RMSVoltageMax) + "|"
                + (Version)sheet.LatestFirmwareVersion + "|" + (sheet as BeamDataSheet)?.DirectivityPath;
        }
    }
}
