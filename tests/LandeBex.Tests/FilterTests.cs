/*
 * These tests check that the equalizer's filters produce biquad coefficients, plotted magnitude
 * and phase curves, and FIR taps that agree with one another at a 48 kHz sampling rate. Each test
 * filter is built on the Parent48k stub and overrides generateMessage, so construction never sends
 * anything. Response evaluates a biquad directly, and that result is the reference the curve
 * methods are compared with. Further tests load a Filter element from XML through reflection,
 * parse an exported coefficient line, and check that out-of-range settings are rejected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using LandeBex.Interfaces;
using LandeBex.Models;
using Xunit;

namespace LandeBex.Tests
{
    /// <summary>
    /// The biquads the equalizer's IIR filters compute for the device and the curves it plots,
    /// and the taps of its FIR.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// The stub reports 48000 Hz, 16 free IIR slots and a null channel. Response also
        /// hard-codes 48000, so the two must change together.
        /// </summary>
        private class Parent48k : IFilterParent
        {
            public int getIIRFilterNumber() { return 0; }
            public void freeIIRNumber(Filter filter) { }
            public int numberOfUnusedIIRFilters() { return 16; }
            public int getSamplingRate() { return 48000; }
            public void sendMessage(Message message) { }
            public Channel getChannel() { return null; }
        }

        // Filter.generateMessage names Channel, which needs WPF and cannot load under Mono; these
        // skip only that send.
        private class TestLowpass : Lowpass
        {
            /// <summary>
            /// The arguments are kind, frequency, quality factor, then gain for the peak and shelf
            /// types, an activation flag and the parent. Here that is 1000 Hz with Q 0.7071.
            /// </summary>
            public TestLowpass() : base(KindEnum.IIRFilter, 1000, 0.7071, true, new Parent48k()) { }
            public override void generateMessage() { }
        }

        private class TestPeak : PeakFilter
        {
            public TestPeak() : base(KindEnum.IIRFilter, 1000, 2, 6, true, new Parent48k()) { }
            public override void generateMessage() { }
        }

        private class TestPeakPhase : PeakPhaseFilter
        {
            public TestPeakPhase() : base(KindEnum.FIRFilter, 1000, 2, 6, true, new Parent48k()) { }
            public override void generateMessage() { }
        }

        private class TestHighShelf : HighShelf
        {
            public TestHighShelf(double g) : base(KindEnum.IIRFilter, 1000, 0.707, g, true, new Parent48k()) { }
            public override void generateMessage() { }
        }

        /// <summary>Response of the biquad at f for 48 kHz.</summary>
        private static Complex Response(Biquad b, double f)
        {
            // z is e^(−jω), so the polynomials below are in z⁻¹. At 1000 Hz, ω = 2π·1000/48000 ≈
            // 0.1309 rad.
            Complex z = Complex.FromPolarCoordinates(1, -2 * Math.PI * f / 48000);
            return (b.B_0 + b.B_1 * z + b.B_2 * z * z) / (b.A_0 + b.A_1 * z + b.A_2 * z * z);
        }

        [Fact]
        public void PeakBiquadAndCurveBoostTheGainAtTheFrequencyOnly()
        {
            var peak = new TestPeak();
            // The peak was built with 6 dB of gain, so the biquad must give exactly 6 dB and zero
            // phase at its centre and stay near 0 dB at 20 Hz.
            Assert.Equal(6.0, 20 * Math.Log10(Response(peak.Biquad, 1000).Magnitude), 6);
            Assert.Equal(0.0, Response(peak.Biquad, 1000).Phase, 6);
            Assert.Equal(0.0, 20 * Math.Log10(Response(peak.Biquad, 20).Magnitude), 2);
            Assert.Equal(6.0, 20 * Math.Log10(peak.transferFuncMagnitude(1000)), 6);
            Assert.Equal(0.0, peak.transferFuncPhase(1000), 6);
            // Away from the centre, the curve's phase only has to match the biquad to 2 decimal
            // places.
            Assert.Equal(Response(peak.Biquad, 500).Phase, peak.transferFuncPhase(500), 2);
        }

        [Fact]
        public void PeakPhaseFirMatchesItsTransferFunctionAtItsFrequency()
        {
            // calcFIRCoefficients needs a Channel, which needs WPF: the spectrum is built here as it
            // builds it (upper half the conjugate of the mirrored lower half), then the equalizer's
            // own inverse transform and FIR response run on it.
            const int taps = 1024;
            var filter = new TestPeakPhase();
            var spectrum = new Complex[taps];
            // Bin n lies at 46.875·n Hz. Bins 0 to 512 come from the filter, and each later bin
            // conjugates bin taps − n, which is already filled because taps − n < n. This symmetry
            // keeps the impulse response real.
            for (int n = 0; n < taps; n++)
                spectrum[n] = n <= taps / 2 ? filter.transferFuncValue(48000.0 / taps * n) : Complex.Conjugate(spectrum[taps - n]);
            // This builds an Equalizer without running any constructor, for the two calls below.
            var equalizer = (Equalizer)FormatterServices.GetUninitializedObject(typeof(Equalizer));
            double[] coefficients = equalizer.calcImpulseResponse(spectrum, taps);
            // The taps are centred on taps / 2, and the response counts the phase from -taps.
            Complex response = equalizer.calcFIRTransferFunctionValue(1000.0 / 48000, coefficients)
                * Complex.FromPolarCoordinates(1, -Math.PI * 1000 / 48000 * taps);
            // Once the centring delay is removed, the FIR must have unity magnitude and the
            // filter's own phase at 1000 Hz, each to 2 places.
            Assert.Equal(0.0, 20 * Math.Log10(response.Magnitude), 2);
            Assert.Equal(filter.transferFuncPhase(1000), response.Phase, 2);
        }

        [Fact]
        public void LowpassIsQAtItsFrequencyAndItsPhaseFallsOnPastMinus90Degrees()
        {
            var lowpass = new TestLowpass();
            // At its cutoff the lowpass magnitude equals Q and its phase is −π/2.
            Assert.Equal(0.7071, Response(lowpass.Biquad, 1000).Magnitude, 4);
            Assert.Equal(-Math.PI / 2, Response(lowpass.Biquad, 1000).Phase, 6);
            Assert.Equal(0.7071, lowpass.transferFuncMagnitude(1000), 4);
            // The last assert uses the analog form at 2000 Hz: the ratio is 2, so atan2(2/0.7071,
            // 1 − 4) = atan2(≈2.828, −3) ≈ 2.386 rad, and the expected phase is ≈ −2.386 rad, past
            // −π/2.
            Assert.Equal(-Math.PI / 2, lowpass.transferFuncPhase(1000), 6);
            // Above f_c the curve's phase goes on towards -180 degrees instead of wrapping.
            Assert.Equal(-Math.Atan2(2 / 0.7071, 1 - 4), lowpass.transferFuncPhase(2000), 9);
        }

        [Fact]
        public void HighShelfCurvePhaseFollowsItsBiquadBetweenTheBandEdges()
        {
            // At f_c = 1000 Hz, ±12 dB puts 1000 Hz between f_c/√A and √A·f_c.
            foreach (double gain in new[] { 12.0, -12.0 })
            {
                var shelf = new TestHighShelf(gain);
                // Between the band edges the curve only approximates the biquad, so it is checked
                // to 1 decimal place.
                Assert.Equal(Response(shelf.Biquad, 1000).Phase, shelf.transferFuncPhase(1000), 1);
            }
        }

        [Fact]
        public void FilterElementWithAnUnknownChildStopsTheLoadInsteadOfHanging()
        {
            var consumeFilter = typeof(Equalizer).GetMethod("consumeFilter", BindingFlags.NonPublic | BindingFlags.Static);
            var reader = XmlReader.Create(new StringReader("<Filter Type=\"Peak\"><Activated>true</Activated><Colour>red</Colour></Filter>"));
            reader.MoveToContent();
            // Running the load on a task lets a hang show up as the 5-second timeout winning,
            // instead of blocking the test run.
            var load = Task.Run(() => consumeFilter.Invoke(null, new object[] { reader, null, Filter.KindEnum.IIRFilter }));
            Assert.True(Task.WhenAny(load, Task.Delay(5000)).Result == load, "the load did not return");
            // The task wraps the failure in an AggregateException, and Invoke wraps it in a
            // TargetInvocationException. The innermost message must name the unknown element.
            Assert.Contains("Colour", load.Exception.InnerException.InnerException.Message);
        }

        [Fact]
        public void ExportLineHoldsTheNormalisedCoefficientsFromMinusA2ToB0()
        {
            // SaveIIRCommand writes one such line per filter.
            var lowpass = new TestLowpass();
            Biquad b = lowpass.Biquad;
            string line = lowpass.BiquadExport();
            Assert.EndsWith("\r\n", line);
            // The invariant culture parses '.' as the decimal point. Leading and trailing
            // whitespace is allowed by double.Parse's default styles, so the final "\r\n" parses.
            double[] values = Array.ConvertAll(line.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            // Every value is divided by A_0, and the two feedback terms change sign.
            double[] expected = { -b.A_2 / b.A_0, -b.A_1 / b.A_0, b.B_2 / b.A_0, b.B_1 / b.A_0, b.B_0 / b.A_0 };
            for (int i = 0; i < 5; i++)
                Assert.Equal(expected[i], values[i], 1e-12);
        }

        [Fact]
        public void OutOfRangeSettingsThrowAndKeepTheCoefficients()
        {
            var peak = new TestPeak();
            string before = peak.Biquad.ToStringOriginal();
            // Q 0.4, 20001 Hz and −12.5 dB all fall outside the accepted ranges.
            Assert.Throws<ArgumentException>(() => peak.QualityFactor = 0.4);
            Assert.Throws<ArgumentException>(() => peak.Frequency = 20001);
            Assert.Throws<ArgumentException>(() => peak.Gain = -12.5);
            // Comparing the printed coefficients before and after shows that no rejected setter
            // changed the biquad.
            Assert.Equal(before, peak.Biquad.ToStringOriginal());
            Assert.Equal(2, peak.QualityFactor);
        }
    }
}
