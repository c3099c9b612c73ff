/*
 * Builds the byte image of a beam preset for the device. fromPreset converts the editor model into
 * the marshalled structs, then toBytes lays the header, every input and every output back to back.
 * fromPreset must run before toBytes, because the struct arrays are created only there.
 * Coefficients, delays, times and levels become 8.24 words byte-swapped by toWord.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using LandeBex.Misc;
using static LandeBex.Misc.SerializableStructs;

namespace LandeBex.Models
{
    /// <summary>
    /// The beam counterpart of PresetWrapper: the basic header, then one input_t per input and one
    /// output_t per output, in that order. A beam preset has no routing matrix; the beams reach the
    /// device through the outputs' delays, levels and filters.
    /// </summary>
    public class BeamPresetWrapper
    {
        preset_basic_t basic;
        input_t[] inputs;
        output_t[] outputs;
        /// <summary>
        /// Set by the constructor; they decide how many records fromPreset reads from the preset
        /// and toBytes writes.
        /// </summary>
        int numberOfInputs;
        int numberOfOutputs;

        public BeamPresetWrapper(int numberOfInputs, int numberOfOutputs)
        {
            this.numberOfInputs = numberOfInputs;
            this.numberOfOutputs = numberOfOutputs;
        }

        public byte[] toBytes()
        {
            int sizeOfBasicStruct = Marshal.SizeOf(typeof(preset_basic_t));
            int sizeOfInputStruct = Marshal.SizeOf(typeof(input_t));
            int sizeOfOutputStruct = Marshal.SizeOf(typeof(output_t));
            // Header plus fixed-size records: with two inputs the inputs end at 41 + 2 * 321 = 683
            // bytes, and the outputs start there with no gap.
            byte[] bytes = new byte[sizeOfBasicStruct + numberOfInputs * sizeOfInputStruct + numberOfOutputs * sizeOfOutputStruct];

            Array.Copy(SerializeHelper.SerializeMessage(basic), bytes, sizeOfBasicStruct);
            for (int i = 0; i < numberOfInputs; ++i)
                Array.Copy(SerializeHelper.SerializeMessage(inputs[i]), 0, bytes, sizeOfBasicStruct + i * sizeOfInputStruct, sizeOfInputStruct);
            for (int i = 0; i < numberOfOutputs; ++i)
                Array.Copy(SerializeHelper.SerializeMessage(outputs[i]), 0, bytes, sizeOfBasicStruct + numberOfInputs * sizeOfInputStruct + i * sizeOfOutputStruct, sizeOfOutputStruct);

            return bytes;
        }

        /// <summary>
        /// Converts the preset the way PresetWrapper.fromPreset does: normalised biquads, delay in
        /// samples, the limiter and the level as linear gain, as byte-swapped 8.24 words.
        /// </summary>
        public void fromPreset(BeamPreset preset)
        {
            // Sizes each biquad array, so it has to be 16, the length the struct layout declares.
            int numberOfIIRFilters = preset.Parent.DataSheet.NumberOfIIRFilters;
            // PadRight only pads; a name longer than 40 characters is cut by the 41-byte field,
            // which keeps room for the terminator.
            basic.name = preset.Name.PadRight(40);

            inputs = new input_t[numberOfInputs];
            for (int i = 0; i < numberOfInputs; ++i)
            {
                inputs[i].equalizer.biquads = toBiquads(preset.Inputs[i].Equalizer, numberOfIIRFilters);
                inputs[i].mute = preset.Inputs[i].MuteActivated;
            }

            outputs = new output_t[numberOfOutputs];
            for (int i = 0; i < numberOfOutputs; ++i)
            {
                Output output = preset.Outputs[i];
                Limiter limiter = output.Limiter;
                outputs[i].name = output.Name.PadRight(20);
                outputs[i].equalizer.biquads = toBiquads(output.Equalizer, numberOfIIRFilters);
                // Milliseconds times the sampling rate gives samples: 2.5 ms at 48000 Hz is 120,
                // stored as the raw integer 120.
                outputs[i].delay = toWord(FixedPoint.to824(Convert.ToInt32(output.Delay * Convert.ToDouble(preset.Parent.SamplingRate) / 1000d)));
                outputs[i].limiter.peak_activated = limiter.Peak_Activated;
                outputs[i].limiter.peak_ratio = Convert.ToUInt32(limiter.Peak_Ratio);
                outputs[i].limiter.peak_threshold = Convert.ToSingle(limiter.Peak_Threshold);
                outputs[i].limiter.peak_soft_knee = limiter.Peak_SoftKnee;
                outputs[i].limiter.peak_hold = toWord(FixedPoint.to824(limiter.Peak_Hold_Converted));
                outputs[i].limiter.peak_decay = toWord(FixedPoint.to824(limiter.Peak_Release_Converted));
                outputs[i].limiter.rms_activated = limiter.RMS_Activated;
                outputs[i].limiter.rms_ratio = Convert.ToUInt32(limiter.RMS_Ratio);
                outputs[i].limiter.rms_threshold = Convert.ToSingle(limiter.RMS_Threshold);
                outputs[i].limiter.rms_soft_knee = limiter.RMS_SoftKnee;
                outputs[i].limiter.rms_attack = toWord(FixedPoint.to824(limiter.RMS_Attack_Converted));
                outputs[i].limiter.rms_hold = toWord(FixedPoint.to824(limiter.RMS_Hold_Converted));
                outputs[i].limiter.rms_decay = toWord(FixedPoint.to824(limiter.RMS_Release_Converted));
                outputs[i].limiter.clip_activated = limiter.Clip_Activated;
                outputs[i].limiter.clip_threshold = Convert.ToSingle(limiter.Clip_Threshold);
                outputs[i].phaseReversed = output.PhaseReversed;
                // Level in dB becomes linear gain: 0 dB gives 1.0 and -6 dB about 0.501. Above
                // about +42.1 dB the gain reaches 128 and to824 throws OverflowException.
                outputs[i].level = toWord(FixedPoint.to824(Math.Pow(10d, output.Level / 20d)));
                outputs[i].mute = output.MuteActivated;
                outputs[i].twoOhmMode = output.TwoOhmMode;
            }
        }

        /// <summary>
        /// One slot per biquad stage (a crossover takes one per sub-filter); inactive filters, a
        /// bypassed equalizer and the unused slots become pass-through (b0 = 1).
        /// </summary>
        private static biquad_t[] toBiquads(Equalizer equalizer, int numberOfIIRFilters)
        {
            biquad_t[] biquads = new biquad_t[numberOfIIRFilters];
            biquad_t passThrough = new biquad_t { b0 = toWord(FixedPoint.to824(1d)) };
            // A bypassed equalizer writes no filters, so every slot becomes pass-through.
            int maxWriteFilters = equalizer.IIRBypassed ? 0 : equalizer.numberOfUsedIIRFilters();
            int j = 0;
            // The loop ends on j, the slot count, while usedFilters steps through the filters. A
            // crossover fills one slot per stage, so the count from numberOfUsedIIRFilters is
            // compared against slots.
            for (int usedFilters = 0; j < maxWriteFilters; ++usedFilters)
            {
                Filter filter = equalizer.IIRFilters[usedFilters];
                // Activated is read from the outer filter, so an inactive crossover turns all its
                // stages into pass-through.
                foreach (Filter stage in filter is Crossover ? (filter as Crossover).Filters : new List<Filter> { filter })
                    biquads[j++] = filter.Activated ? toBiquad(stage.Biquad) : passThrough;
            }
            for (; j < numberOfIIRFilters; ++j)
                biquads[j] = passThrough;
            return biquads;
        }

        /// <summary>
        /// Normalised by A_0, with the feedback terms negated.
        /// </summary>
        private static biquad_t toBiquad(Biquad biquad)
        {
            // Divides by A_0 so the device's leading feedback coefficient is 1; for example, A_0 =
            // 2 and B_0 = 1 give b0 = 0.5. Any result at or beyond 128 throws in to824.
            double mult = biquad.A_0;
            return new biquad_t
            {
                a1 = toWord(FixedPoint.to824(-biquad.A_1 / mult)),
                a2 = toWord(FixedPoint.to824(-biquad.A_2 / mult)),
                b0 = toWord(FixedPoint.to824(biquad.B_0 / mult)),
                b1 = toWord(FixedPoint.to824(biquad.B_1 / mult)),
                b2 = toWord(FixedPoint.to824(biquad.B_2 / mult))
            };
        }

        /// <summary>
        /// Joins the MSB-first bytes of to824 and swaps them into the stored byte order.
        /// </summary>
        private static uint toWord(byte[] resByte)
        {
            // 1.0 gives bytes 01 00 00 00, joined into 0x01000000 and swapped to 0x00000001, which
            // a little-endian machine marshals as 01 00 00 00, MSB first.
            return SerializableStructs.ReverseBytes((uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3]);
        }
    }
}
