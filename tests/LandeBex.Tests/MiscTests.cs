using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LandeBex.Misc;
using LandeBex.Misc.CRC;
using Xunit;
using static LandeBex.Misc.SerializableStructs;

namespace LandeBex.Tests
{
    public class FixedPointTests
    {
        [Fact]
        public void To824WritesSignedWordsMsbFirstAndFrom824ReadsThemBack()
        {
            Assert.Equal(new byte[] { 0x01, 0, 0, 0 }, FixedPoint.to824(1.0));
            Assert.Equal(new byte[] { 0xFF, 0, 0, 0 }, FixedPoint.to824(-1.0));
            Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, FixedPoint.to824(-128.0));
            Assert.Equal(-1.0, FixedPoint.from824(0xFF000000));
            Assert.Equal(-0.5, FixedPoint.fixedPointToDouble(0xFF800000, 32, 24));
            Assert.Equal(127.5, FixedPoint.from824(0x7F800000));
        }

        [Fact]
        public void IntOverloadKeepsTheRawCountAndStringsAreHexWords()
        {
            Assert.Equal(new byte[] { 0, 0, 0, 120 }, FixedPoint.to824(120));
            Assert.Equal("00017700", FixedPoint.to824string(96000));
            // -6 dB as linear gain
            Assert.Equal("00804DCE", FixedPoint.to824string(Math.Pow(10, -6 / 20.0)));
        }

        [Fact]
        public void To824RoundsToTheNearestStepAndRejectsValuesOutOfRange()
        {
            double step = 1.0 / (1 << 24);
            Assert.Equal(new byte[] { 0, 0, 0, 2 }, FixedPoint.to824(1.6 * step));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, FixedPoint.to824(-1.6 * step));
            Assert.Throws<OverflowException>(() => FixedPoint.to824(128.0));
            Assert.Throws<OverflowException>(() => FixedPoint.to824(double.NaN));
        }
    }

    public class ConversionTests
    {
        [Fact]
        public void HexTextAndBytesConvertBothWays()
        {
            Assert.Equal(new byte[] { 0xC0, 0xA8, 0x02, 0x0a }, TypeConvertions.StringToByteArrayFastest("C0a8020A"));
            Assert.Equal("C0A8020A", TypeConvertions.ByteArrayToStringOther(new byte[] { 0xC0, 0xA8, 0x02, 0x0a }));
            Assert.Equal("70:B3:D5:1F:00:0", string.Join(":", TypeConvertions.SplitInParts("70B3D51F000", 2)));
        }

        [Fact]
        public void BadHexTextThrows()
        {
            Assert.Throws<FormatException>(() => TypeConvertions.StringToByteArrayFastest("0G"));
            Assert.Throws<ArgumentOutOfRangeException>(() => TypeConvertions.StringToByteArrayFastest("ABC"));
        }

        [Fact]
        public void MessageBlocksAre256BytesAndTheLastIsPadded()
        {
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            string first = GenerateMessageHelper.generateMessageHelper(data, 0, true);
            string last = GenerateMessageHelper.generateMessageHelper(data, 1, true);
            Assert.Equal(data.Take(256), TypeConvertions.StringToByteArrayFastest(first));
            Assert.Equal(data.Skip(256).Concat(new byte[212]), TypeConvertions.StringToByteArrayFastest(last));
            string firmware = GenerateMessageHelper.generateMessageHelper(data, 1, false);
            Assert.Equal(data.Skip(256).Concat(Enumerable.Repeat((byte)0xFF, 212)), TypeConvertions.StringToByteArrayFastest(firmware));
        }

        [Fact]
        public void Crc16GivesTheCheckValueOfCrc16Arc()
        {
            Assert.Equal(0xBB3D, Crc16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }

    public class SerializableStructsTests
    {
        private static T Read<T>(byte[] data) where T : struct
        {
            IntPtr p = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, p, data.Length);
            T result = (T)Marshal.PtrToStructure(p, typeof(T));
            Marshal.FreeHGlobal(p);
            return result;
        }

        [Fact]
        public void OutputStructWritesAndReadsBackUnchanged()
        {
            var output = new output_t { name = "Subwoofer left 12345", delay = ReverseBytes(120), level = 0x00000001, mute = true, twoOhmMode = true };
            output.equalizer.biquads = Enumerable.Range(0, 16).Select(i => new biquad_t { b0 = (uint)i, a2 = 0xDEADBEEF }).ToArray();
            output.limiter.rms_threshold = -12.5f;
            output.limiter.clip_activated = true;
            byte[] bytes = SerializeHelper.SerializeMessage(output);
            output_t back = Read<output_t>(bytes);

            Assert.Equal(21 + 16 * 20 + 4 + 45 + 1 + 4 + 2, bytes.Length);
            Assert.Equal("Subwoofer left 12345", back.name);
            Assert.Equal(new byte[] { 0, 0, 0, 120 }, bytes.Skip(21 + 320).Take(4));
            Assert.Equal(15u, back.equalizer.biquads[15].b0);
            Assert.Equal(-12.5f, back.limiter.rms_threshold);
            Assert.Equal(bytes, SerializeHelper.SerializeMessage(back));
        }

        [Fact]
        public void MetaStructsWriteAndReadBackUnchanged()
        {
            var input = new input_meta_t { name = "Mic".PadRight(20) };
            input.equalizer.iirFilters = new filter_t[16];
            input.equalizer.firFilters = new filter_t[16];
            input.equalizer.iirFilters[3] = new filter_t { activated = true, f_c = 1000, g = -3.5, q = 0.707, kind = kind_t.Highpass_48dB_Tschebyscheff };
            input.equalizer.isWindowActivated = true;
            byte[] bytes = SerializeHelper.SerializeMessage(input);
            input_meta_t back = Read<input_meta_t>(bytes);

            Assert.Equal(input.equalizer.iirFilters[3], back.equalizer.iirFilters[3]);
            Assert.Equal("Mic", back.name.TrimEnd());
            Assert.Equal(bytes, SerializeHelper.SerializeMessage(back));

            var control = new beam_control_meta_t { beams = new beam_meta_t[4], optimization = 3 };
            for (int i = 0; i < 4; i++)
                control.beams[i].equalizer = input.equalizer;
            control.beams[2].beamAngle = -12.25;
            control.limiter.rms_threshold = -20.5;
            bytes = SerializeHelper.SerializeMessage(control);
            Assert.Equal(bytes, SerializeHelper.SerializeMessage(Read<beam_control_meta_t>(bytes)));
            Assert.Equal(-12.25, Read<beam_control_meta_t>(bytes).beams[2].beamAngle);
        }
    }
}
