/*
 * Checks CheckForUpdatesCommand.getNewerVersion against the file named by
 * Settings.Default.UpdateLocation: a newer published version is returned, an older one gives null,
 * and a missing file throws. Each test that changes the setting restores it in a finally block, so
 * later tests see the default location again.
 */
using System;
using System.IO;
using LandeBex.Commands;
using LandeBex.Properties;
using Xunit;

namespace LandeBex.Tests
{
    public class CheckForUpdatesTests
    {
        [Theory]
        [InlineData("# published by the update server\n\n99.2.0.0\n", "99.2.0.0")]
        [InlineData("0.9.0.0\n", null)]
        public void OnlyANewerPublishedVersionIsReported(string published, string expected)
        {
            string file = Path.GetTempFileName();
            string location = Settings.Default.UpdateLocation;
            try
            {
                File.WriteAllText(file, published);
                Settings.Default.UpdateLocation = file;
                Assert.Equal(expected == null ? null : Version.Parse(expected), CheckForUpdatesCommand.getNewerVersion());
            }
            finally
            {
                Settings.Default.UpdateLocation = location;
                File.Delete(file);
            }
        }

        [Fact]
        public void TheDefaultLocationIsTheFileShippedWithTheProgram()
        {
            // The stand-in publishes the program's own version, so nothing newer is found there.
            Assert.Null(CheckForUpdatesCommand.getNewerVersion());
        }

        [Fact]
        public void AMissingUpdateLocationFails()
        {
            string location = Settings.Default.UpdateLocation;
            try
            {
                // A fresh Guid as the file name in the temp folder makes sure nothing exists at
                // that location.
                Settings.Default.UpdateLocation = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                // ThrowsAny accepts any exception type, so the test holds whatever the failed read
                // throws.
                Assert.ThrowsAny<Exception>(() => CheckForUpdatesCommand.getNewerVersion());
            }
            finally
            {
                Settings.Default.UpdateLocation = location;
            }
        }
    }
}
