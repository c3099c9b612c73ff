/*
 * Writes a list holding one MultiDataSheet and one BeamDataSheet to a temporary file with
 * BinaryFormatter. It reads the file back through BinarySerializer.ReadFromBinaryFile and checks
 * that each item returns as its own subclass with its fields intact.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LandeBex.Misc;
using LandeBex.Models;
using Xunit;

namespace LandeBex.Tests
{
    /// <summary>
    /// The older binary .ds data sheet files, read as LoadDataSheetsCommand reads them.
    /// </summary>
    public class BinaryDataSheetTests
    {
        [Fact]
        public void BinaryDataSheetFileLoadsBackWithItsSheetKinds()
        {
            var sheets = new List<DataSheet>
            {
                new MultiDataSheet { DeviceType = "multi", NumberOfInputs = 2 },
                new BeamDataSheet { DeviceType = "beam", NumberOfBeams = 3 },
            };
            string file = Path.GetTempFileName();
            using (Stream stream = File.Create(file))
            {
                // The whole list is written as one object graph, so the reader has to ask for
                // List<DataSheet>, not for single sheets.
                new BinaryFormatter().Serialize(stream, sheets);
            }
            List<DataSheet> back = BinarySerializer.ReadFromBinaryFile<List<DataSheet>>(file);
            File.Delete(file);

            Assert.Equal("multi", back[0].DeviceType);
            // Assert.IsType checks the runtime subclass and returns the cast value, so a sheet
            // read back as the plain base type fails here.
            Assert.Equal(2, Assert.IsType<MultiDataSheet>(back[0]).NumberOfInputs);
            Assert.Equal("beam", back[1].DeviceType);
            Assert.Equal(3, Assert.IsType<BeamDataSheet>(back[1]).NumberOfBeams);
        }
    }
}
