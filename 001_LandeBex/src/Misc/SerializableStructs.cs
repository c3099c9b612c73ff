/*
 * Declares the packed structs that are marshalled byte for byte into the device's preset data and
 * preset meta blocks, plus ReverseBytes, which swaps the byte order of a 32-bit word. The first
 * region holds what the DSP uses: biquad coefficients, delay, limiter and level per input or
 * output. The second region keeps editor values such as filter frequencies, gains, Q and beam
 * geometry as plain numbers. Field order, types and marshalling attributes define the byte layout.
 * Reordering a field or changing its type shifts every byte after it.
 */
using System.Runtime.InteropServices;
using LandeBex.Enums;

namespace LandeBex.Misc
{
    /// <summary>
    /// The binary preset layout exchanged with the device in 256-byte blocks: packed (Pack = 1),
    /// bools in one byte, enums in four, text fields zero-terminated (a field of N characters takes
    /// N + 1 bytes), filter slot arrays of NumberOfIIRFilters and NumberOfFIRFilters entries, which
    /// the data sheets must set to 16. 8.24 words in these structs are kept byte-swapped
    /// (ReverseBytes), so they are stored MSB first.
    /// </summary>
    public static class SerializableStructs
    {
        /// <summary>
        /// Length of every filter slot array below. Changing it changes the size of equalizer_t and
        /// equalizer_meta_t, and with them every preset block.
        /// </summary>
        private const int NumberOfFilterSlots = 16;

        /// <summary>
        /// Swaps bytes 0 and 3, and bytes 1 and 2: 0x01000000 (1.0 in 8.24) becomes 0x00000001.
        /// Applying it twice gives back the input.
        /// </summary>
        public static uint ReverseBytes(uint value)
        {
            return (value & 0x000000FFu) << 24 | (value & 0x0000FF00u) << 8 | (value & 0x00FF0000u) >> 8 | (value & 0xFF000000u) >> 24;
        }

        /// <summary>
        /// Stored as a four-byte enum in filter_t, numbered by member order from Peak = 0.
        /// Inserting a member renumbers those after it and changes what stored meta blocks mean.
        /// </summary>
        public enum kind_t
        {
            Peak, Notch, Bandpass, LowShelf, HighShelf, Allpass, BrickLowpass, BrickHighpass, Lowpass_12dB, Highpass_12dB,
            Lowpass_24dB_Butterworth, Lowpass_24dB_Bessel, Lowpass_24dB_Linkwitz, Lowpass_24dB_Tschebyscheff,
            Lowpass_36dB_Butterworth, Lowpass_36dB_Bessel, Lowpass_36dB_Linkwitz, Lowpass_36dB_Tschebyscheff,
            Lowpass_48dB_Butterworth, Lowpass_48dB_Bessel, Lowpass_48dB_Linkwitz, Lowpass_48dB_Tschebyscheff,
            Highpass_24dB_Butterworth, Highpass_24dB_Bessel, Highpass_24dB_Linkwitz, Highpass_24dB_Tschebyscheff,
            Highpass_36dB_Butterworth, Highpass_36dB_Bessel, Highpass_36dB_Linkwitz, Highpass_36dB_Tschebyscheff,
            Highpass_48dB_Butterworth, Highpass_48dB_Bessel, Highpass_48dB_Linkwitz, Highpass_48dB_Tschebyscheff
        }

        #region Preset data (PresetWrapper)
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct preset_basic_t
        {
            /// <summary>
            /// ByValTStr with SizeConst 41 reserves 41 bytes: up to 40 characters and the
            /// terminating zero, which is why BeamPresetWrapper pads names to 40.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string name;
        }

        /// <summary>Coefficients as byte-swapped 8.24 words, feedback terms negated.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct biquad_t
        {
            /// <summary>
            /// Five 4-byte words, 20 bytes per stage, laid out in the order a1, a2, b0, b1, b2.
            /// </summary>
            public uint a1, a2, b0, b1, b2;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct equalizer_t
        {
            /// <summary>
            /// 16 stages of 20 bytes each, so 320 bytes per equalizer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NumberOfFilterSlots)] public biquad_t[] biquads;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct limiter_t
        {
            /// <summary>
            /// Each U1 bool takes one byte, so with Pack = 1 the next uint starts unaligned,
            /// directly after it.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)] public bool peak_activated;
            /// <summary>
            /// Ratios are plain integers and thresholds 4-byte floats; only the hold, decay and
            /// attack times are byte-swapped 8.24 words.
            /// </summary>
            public uint peak_ratio;
            public float peak_threshold;
            [MarshalAs(UnmanagedType.U1)] public bool peak_soft_knee;
            public uint peak_hold, peak_decay;
            [MarshalAs(UnmanagedType.U1)] public bool rms_activated;
            public uint rms_ratio;
            public float rms_threshold;
            [MarshalAs(UnmanagedType.U1)] public bool rms_soft_knee;
            public uint rms_attack, rms_hold, rms_decay;
            [MarshalAs(UnmanagedType.U1)] public bool clip_activated;
            public float clip_threshold;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct input_t
        {
            /// <summary>
            /// 320 equalizer bytes followed by the mute byte, so each input record is 321 bytes.
            /// </summary>
            public equalizer_t equalizer;
            [MarshalAs(UnmanagedType.U1)] public bool mute;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct output_t
        {
            /// <summary>
            /// 21 bytes: up to 20 characters plus the terminator, matching PadRight(20) in
            /// BeamPresetWrapper.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string name;
            public equalizer_t equalizer;
            /// <summary>
            /// Delay in samples, stored as the raw integer in a byte-swapped word, not scaled by
            /// 2^24.
            /// </summary>
            public uint delay;
            public limiter_t limiter;
            [MarshalAs(UnmanagedType.U1)] public bool phaseReversed;
            /// <summary>
            /// Linear gain as a byte-swapped 8.24 word.
            /// </summary>
            public uint level;
            [MarshalAs(UnmanagedType.U1)] public bool mute;
            [MarshalAs(UnmanagedType.U1)] public bool twoOhmMode;
        }
        #endregion

        #region Preset meta (PresetMetaWrapper, BeamPresetMetaWrapper)
        /// <summary>
        /// Plain editor values: cutoff as int, gain and Q as 8-byte doubles, kind as a 4-byte enum,
        /// so one packed entry is 1 + 4 + 8 + 8 + 1 + 4 = 26 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct filter_t
        {
            [MarshalAs(UnmanagedType.U1)] public bool activated;
            public int f_c;
            public double g;
            public double q;
            [MarshalAs(UnmanagedType.U1)] public bool isProtected;
            public kind_t kind;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct equalizer_meta_t
        {
            [MarshalAs(UnmanagedType.U1)] public bool iirBypassed;
            [MarshalAs(UnmanagedType.U1)] public bool firBypassed;
            /// <summary>
            /// The IIR and FIR arrays each hold 16 entries of 26 bytes, 416 bytes per array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NumberOfFilterSlots)] public filter_t[] iirFilters;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NumberOfFilterSlots)] public filter_t[] firFilters;
            [MarshalAs(UnmanagedType.U1)] public bool areCoefficientsProtected;
            public FIRTypeEnum firType;
            [MarshalAs(UnmanagedType.U1)] public bool isWindowActivated;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct preset_basic_meta_t
        {
            /// <summary>
            /// The change date is text of up to 20 characters, not a DateTime; the struct fixes no
            /// format for it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string changeDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string note;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct input_meta_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string name;
            public equalizer_meta_t equalizer;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct output_meta_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string name;
            public equalizer_meta_t equalizer;
            [MarshalAs(UnmanagedType.U1)] public bool limiter_is_protected;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct beam_preset_basic_meta_t
        {
            /// <summary>
            /// Unlike preset_basic_meta_t, the beam header carries the name itself, ahead of the
            /// date and the note.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string changeDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string note;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct beam_input_meta_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string name;
            /// <summary>
            /// Beam inputs keep priority threshold, delay and level as doubles rather than as
            /// device words.
            /// </summary>
            public double priorityThreshold;
            public equalizer_meta_t equalizer;
            public double delay, level;
            [MarshalAs(UnmanagedType.U1)] public bool phaseReversed;
            [MarshalAs(UnmanagedType.U1)] public bool mute;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct beam_meta_t
        {
            /// <summary>
            /// Geometry and level of one beam as doubles; beam_control_meta_t holds four of these.
            /// </summary>
            public double beamAngle, beamOpeningAngle, beamFocusDistance, beamLevel;
            public int speakerCount;
            [MarshalAs(UnmanagedType.U1)] public bool beamActivated;
            public equalizer_meta_t equalizer;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct audience_meta_t
        {
            public double height, depth, listeningHeight;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct mechanical_meta_t
        {
            public double xPos, yPosCenter, mechanicalTiltAngle;
            [MarshalAs(UnmanagedType.U1)] public bool upsideDown;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct beam_limiter_meta_t
        {
            [MarshalAs(UnmanagedType.U1)] public bool limiter_is_protected;
            [MarshalAs(UnmanagedType.U1)] public bool peak_activated;
            /// <summary>
            /// Unlike limiter_t, times and ratios are ints and thresholds are doubles, not 8.24
            /// words.
            /// </summary>
            public int peak_decay, peak_hold, peak_ratio;
            [MarshalAs(UnmanagedType.U1)] public bool peak_soft_knee;
            public double peak_threshold;
            [MarshalAs(UnmanagedType.U1)] public bool rms_activated;
            public int rms_attack, rms_decay, rms_hold, rms_ratio;
            [MarshalAs(UnmanagedType.U1)] public bool rms_soft_knee;
            public double rms_threshold;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct beam_control_meta_t
        {
            public audience_meta_t audience;
            public mechanical_meta_t mechanical;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public beam_meta_t[] beams;
            public beam_limiter_meta_t limiter;
            public int optimization;
            public OptimizationTypeEnum optimizationType;
        }
        #endregion
    }
}
