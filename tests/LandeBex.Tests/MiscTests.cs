/*
 * Tests of byte-level helpers: FixedPoint's signed 8.24 conversions, conversion between hex text
 * and bytes, and splitting data into 256-byte message blocks. They also cover the CRC-16 check
 * value and the preset wrappers. Those wrappers read blocks built with
 * SerializeHelper.SerializeMessage and must write them back byte for byte. Each test builds its
 * input in place; the only shared data are the read-only Biquads array and the EqualizerMeta
 * factory.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using LandeBex.Enums;
using LandeBex.Misc;
using LandeBex.Misc.CRC;
using LandeBex.Models;
using Xunit;
using static LandeBex.Misc.SerializableStructs;

namespace LandeBex.Tests
{
    public class FixedPointTests
    {
        [Fact]
        public void To824WritesSignedWordsMsbFirstAndFrom824ReadsThemBack()
        {
            // In 8.24 the top byte holds the signed integer part and the lower 24 bits the
            // fraction, written most significant byte first. So 1.0 is 0x01000000, -1.0 is
            // 0xFF000000 in two's complement, and -128.0, the smallest value, is 0x80000000.
            Assert.Equal(new byte[] { 0x01, 0, 0, 0 }, FixedPoint.to824(1.0));
            Assert.Equal(new byte[] { 0xFF, 0, 0, 0 }, FixedPoint.to824(-1.0));
            Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, FixedPoint.to824(-128.0));
            Assert.Equal(-1.0, FixedPoint.from824(0xFF000000));
            // The two numbers are the total width and the fraction bits: 0xFF800000 is -8388608 as
            // a signed 32-bit value, and dividing by 2^24 gives -0.5.
            Assert.Equal(-0.5, FixedPoint.fixedPointToDouble(0xFF800000, 32, 24));
            // 0x7F800000 is 2139095040, and dividing by 16777216 gives 127.5.
            Assert.Equal(127.5, FixedPoint.from824(0x7F800000));
        }

        /// <summary>
        /// The -6 dB case works out as 10^(-0.3) ≈ 0.5011872, times 2^24 ≈ 8408526.47, which rounds
        /// to 8408526 = 0x804DCE.
        /// </summary>
        [Fact]
        public void IntOverloadKeepsTheRawCountAndStringsAreHexWords()
        {
            // The int overload writes the count unscaled: 120 becomes 0x00000078, not 120 shifted
            // up by 24 bits.
            Assert.Equal(new byte[] { 0, 0, 0, 120 }, FixedPoint.to824(120));
            // 96000 is 0x17700, padded to eight upper-case hex digits.
            Assert.Equal("00017700", FixedPoint.to824string(96000));
            // -6 dB as linear gain
            Assert.Equal("00804DCE", FixedPoint.to824string(Math.Pow(10, -6 / 20.0)));
        }

        [Fact]
        public void To824RoundsToTheNearestStepAndRejectsValuesOutOfRange()
        {
            double step = 1.0 / (1 << 24);
            // 1.6 steps rounds to 2 instead of truncating to 1, and -1.6 steps rounds to -2, which
            // is 0xFFFFFFFE.
            Assert.Equal(new byte[] { 0, 0, 0, 2 }, FixedPoint.to824(1.6 * step));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, FixedPoint.to824(-1.6 * step));
            // 128.0 would need the count 0x80000000 as a positive number, one past the largest
            // signed value, so it throws; NaN has no integer value and throws the same exception.
            Assert.Throws<OverflowException>(() => FixedPoint.to824(128.0));
            Assert.Throws<OverflowException>(() => FixedPoint.to824(double.NaN));
        }
    }

    public class ConversionTests
    {
        [Fact]
        public void HexTextAndBytesConvertBothWays()
        {
            // Both upper-case and lower-case digits are accepted, and each pair of characters
            // gives one byte.
            Assert.Equal(new byte[] { 0xC0, 0xA8, 0x02, 0x0a }, TypeConvertions.StringToByteArrayFastest("C0a8020A"));
            // The bytes are written back as upper-case digits with no separators.
            Assert.Equal("C0A8020A", TypeConvertions.ByteArrayToStringOther(new byte[] { 0xC0, 0xA8, 0x02, 0x0a }));
            // SplitInParts cuts from the left into pieces of the given length and the last piece
            // keeps the rest: 11 digits give five pairs and a lone "0".
            Assert.Equal("70:B3:D5:1F:00:0", string.Join(":", TypeConvertions.SplitInParts("70B3D51F000", 2)));
        }

        [Fact]
        public void BadHexTextThrows()
        {
            // A character outside the hex digits gives FormatException, while an odd length of 3
            // gives ArgumentOutOfRangeException instead.
            Assert.Throws<FormatException>(() => TypeConvertions.StringToByteArrayFastest("0G"));
            Assert.Throws<ArgumentOutOfRangeException>(() => TypeConvertions.StringToByteArrayFastest("ABC"));
        }

        [Fact]
        public void MessageBlocksAre256BytesAndTheLastIsPadded()
        {
            // 300 bytes make two blocks: block 0 holds bytes 0 to 255, and block 1 holds the
            // remaining 44 bytes plus 212 bytes of padding to reach 256.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            string first = GenerateMessageHelper.generateMessageHelper(data, 0, true);
            string last = GenerateMessageHelper.generateMessageHelper(data, 1, true);
            Assert.Equal(data.Take(256), TypeConvertions.StringToByteArrayFastest(first));
            Assert.Equal(data.Skip(256).Concat(new byte[212]), TypeConvertions.StringToByteArrayFastest(last));
            // With false as the last argument the padding is 0xFF instead of zero.
            string firmware = GenerateMessageHelper.generateMessageHelper(data, 1, false);
            Assert.Equal(data.Skip(256).Concat(Enumerable.Repeat((byte)0xFF, 212)), TypeConvertions.StringToByteArrayFastest(firmware));
        }

        [Fact]
        public void Crc16GivesTheCheckValueOfCrc16Arc()
        {
            // "123456789" in ASCII is the usual check input and 0xBB3D is its CRC-16/ARC value, so
            // a change of polynomial, bit order or initial value shows up here.
            Assert.Equal(0xBB3D, Crc16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }

    /// <summary>
    /// The preset blocks the device sends are read by the wrappers and written back unchanged.
    /// </summary>
    public class PresetWrapperTests
    {
        /// <summary>
        /// Sixteen biquads whose b0 runs from 0 to 15 and whose a2 holds one fixed nonzero pattern,
        /// so a reordered or misplaced entry changes the bytes.
        /// </summary>
        private static readonly biquad_t[] Biquads = Enumerable.Range(0, 16).Select(i => new biquad_t { b0 = (uint)i, a2 = 0xDEADBEEF }).ToArray();

        /// <summary>
        /// Returns a new meta block on each call, so an expected value is never changed through
        /// another copy; only IIR filter 3 is set, and the other 31 filter entries keep their
        /// defaults.
        /// </summary>
        private static equalizer_meta_t EqualizerMeta()
        {
            var equalizer = new equalizer_meta_t { iirFilters = new filter_t[16], firFilters = new filter_t[16], isWindowActivated = true };
            equalizer.iirFilters[3] = new filter_t { activated = true, f_c = 1000, g = -3.5, q = 0.707, kind = kind_t.Highpass_48dB_Tschebyscheff };
            return equalizer;
        }

        [Fact]
        public void PresetBlockIsReadAndWrittenBackUnchanged()
        {
            // ReverseBytes(120) stores the delay byte-swapped, so the serialized block shows it as
            // 0, 0, 0, 120; the last assertion reads it at that offset.
            var output = new output_t { name = "Subwoofer left 12345", equalizer = { biquads = Biquads }, delay = ReverseBytes(120), level = 0x00000001, mute = true, twoOhmMode = true };
            output.limiter.rms_threshold = -12.5f;
            output.limiter.clip_activated = true;
            // Assigning output_t copies it, so top and output differ only in name, as the name
            // checks below show; both still refer to the same Biquads array.
            var top = output;
            top.name = "Top";
            byte[] bytes = SerializeHelper.SerializeMessage(new preset_basic_t { name = "Preset 1" })
                .Concat(new byte[] { 1, 0 })
                .Concat(SerializeHelper.SerializeMessage(new input_t { equalizer = { biquads = Biquads }, mute = true }))
                .Concat(SerializeHelper.SerializeMessage(top))
                .Concat(SerializeHelper.SerializeMessage(output)).ToArray();

            // One input and two outputs: header, routing matrix, input, outputs as the device has them.
            var wrapper = new PresetWrapper(1, 2);
            // Header 41, routing 2, input 321 and two outputs of 397 each: 1158 bytes, exactly the
            // length of the block built above.
            Assert.Equal(41 + 2 + 321 + 2 * 397, wrapper.size());
            wrapper.fromBytes(bytes);
            Assert.True(wrapper.Inputs[0].mute);
            Assert.Equal("Top", wrapper.Outputs[0].name);
            Assert.Equal("Subwoofer left 12345", wrapper.Outputs[1].name);
            Assert.Equal(15u, wrapper.Outputs[1].equalizer.biquads[15].b0);
            Assert.Equal(-12.5f, wrapper.Outputs[1].limiter.rms_threshold);
            byte[] written = wrapper.toBytes();
            Assert.Equal(bytes, written);
            // Header, routing, input and the first output take 41 + 2 + 321 + 397 = 761 bytes; the
            // 341 bytes before the second output's delay bring the offset to 1102.
            Assert.Equal(new byte[] { 0, 0, 0, 120 }, written.Skip(41 + 2 + 321 + 397 + 21 + 320).Take(4));
        }

        [Fact]
        public void PresetMetaBlockIsReadAndWrittenBackUnchanged()
        {
            // The meta block is the header, one input meta per input, then one output meta per
            // output, and the wrapper's size must equal their joined length.
            byte[] bytes = SerializeHelper.SerializeMessage(new preset_basic_meta_t { changeDate = "2024-05-01 12:00", note = "Stage" })
                .Concat(SerializeHelper.SerializeMessage(new input_meta_t { name = "Mic".PadRight(20), equalizer = EqualizerMeta() }))
                .Concat(SerializeHelper.SerializeMessage(new input_meta_t { name = "Line", equalizer = EqualizerMeta() }))
                .Concat(SerializeHelper.SerializeMessage(new output_meta_t { name = "Sub", equalizer = EqualizerMeta(), limiter_is_protected = true })).ToArray();

            // Two inputs and one output, matching the blocks built above.
            var meta = new PresetMetaWrapper(2, 1);
            Assert.Equal(bytes.Length, meta.size());
            meta.fromBytes(bytes);
            Assert.Equal(EqualizerMeta().iirFilters[3], meta.InputMetas[0].equalizer.iirFilters[3]);
            // The padded name comes back with its trailing spaces, so TrimEnd is needed, while the
            // short "Line" comes back exactly as written.
            Assert.Equal("Mic", meta.InputMetas[0].name.TrimEnd());
            Assert.Equal("Line", meta.InputMetas[1].name);
            Assert.True(meta.OutputMetas[0].limiter_is_protected);
            Assert.Equal(bytes, meta.toBytes());
        }

        [Fact]
        public void NewEqualizerAndZeroedMetaBlockAreLinearPhase()
        {
            // The constructor (which needs WPF here) leaves firType at its default.
            var equalizer = (Equalizer)FormatterServices.GetUninitializedObject(typeof(Equalizer));
            // GetUninitializedObject runs no constructor, so FirType reads the field's default; a
            // zero-filled meta block is expected to give the same linphase value.
            Assert.Equal(FIRTypeEnum.linphase, equalizer.FirType);
            var meta = new PresetMetaWrapper(1, 1);
            // An all-zero array of exactly size() bytes is read, so every field takes its zero
            // value.
            meta.fromBytes(new byte[meta.size()]);
            Assert.Equal(FIRTypeEnum.linphase, meta.OutputMetas[0].equalizer.firType);
        }

        [Fact]
        public void BeamPresetMetaBlockIsReadAndWrittenBackUnchanged()
        {
            // Four beams, each with its own equalizer meta; only beam 2's angle and the limiter
            // threshold differ from the defaults, and the angle is checked after reading.
            var control = new beam_control_meta_t { beams = new beam_meta_t[4], optimization = 3 };
            for (int i = 0; i < 4; i++)
                control.beams[i].equalizer = EqualizerMeta();
            control.beams[2].beamAngle = -12.25;
            control.limiter.rms_threshold = -20.5;
            byte[] bytes = SerializeHelper.SerializeMessage(new beam_preset_basic_meta_t { name = "Beam", changeDate = "2024-05-01 12:00", note = "" })
                .Concat(SerializeHelper.SerializeMessage(new beam_input_meta_t { name = "In 1", equalizer = EqualizerMeta() }))
                .Concat(SerializeHelper.SerializeMessage(new beam_input_meta_t { name = "In 2", equalizer = EqualizerMeta(), delay = 2.5 }))
                .Concat(SerializeHelper.SerializeMessage(control)).ToArray();

            // The wrapper takes only the input count, and its size matching the block shows that
            // its beam control part holds the four beams built here.
            var meta = new BeamPresetMetaWrapper(2);
            Assert.Equal(bytes.Length, meta.size());
            meta.fromBytes(bytes);
            Assert.Equal(2.5, meta.InputMetas[1].delay);
            Assert.Equal(-12.25, meta.BeamControlMeta.beams[2].beamAngle);
            Assert.Equal(bytes, meta.toBytes());
        }
    }
}
