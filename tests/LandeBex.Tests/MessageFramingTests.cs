using LandeBex.Utils;
using Xunit;

namespace LandeBex.Tests
{
    /// <summary>
    /// The program frames every message with MessageHelper.Termination and strips it, and the
    /// ":23" of a device's end point, with the string overloads of StringExtensions.
    /// </summary>
    public class MessageFramingTests
    {
        [Fact]
        public void TrimEndRemovesOneExactSuffixOnly()
        {
            // The handshake reply as RefreshDevicesCommand reads it.
            Assert.Equal("2()hd P12;4711;1.1.0;1;0;0;Stage left", "2()hd P12;4711;1.1.0;1;0;0;Stage left+#\r\n".TrimEnd(MessageHelper.Termination));
            Assert.Equal("6(16)0+#\r\n", "6(16)0+#\r\n+#\r\n".TrimEnd(MessageHelper.Termination));
            Assert.Equal("6(16)0", "6(16)0".TrimEnd(MessageHelper.Termination));
            // The device's IP is its end point without ":23"; digits 2 and 3 before it stay.
            Assert.Equal("192.168.2.23", "192.168.2.23:23".TrimEnd(":23"));
            Assert.Equal("10.0.0.32", "10.0.0.32:23".TrimEnd(":23"));
        }

        [Fact]
        public void TrimStartRemovesEveryLeadingTerminator()
        {
            // EthernetCommunicator.Receive drops everything up to the last message this way.
            Assert.Equal("102(1)-40", "+#\r\n+#\r\n102(1)-40".TrimStart(MessageHelper.Termination));
            Assert.Equal("6(5)0+#\r\n", "6(5)0+#\r\n".TrimStart(MessageHelper.Termination));
        }
    }

    /// <summary>
    /// The log templates and SaveMessageLogCommand show MsgString and Description.
    /// </summary>
    public class MessageLogTests
    {
        [Fact]
        public void ErrorEntryAddedToTheLogShowsItsText()
        {
            // As RefreshDevicesCommand and the devices' ParseMessage log an error.
            var error = new Models.Message(Models.Message.MessageType.error, "Fehlerhafte Nachricht empfangen:\n\"99(1)\".");
            Assert.Equal("Fehlerhafte Nachricht empfangen:\n\"99(1)\".", error.MsgString);
            Assert.Equal(error.MsgString, error.Description);
        }
    }
}
