using LandeBex.Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;


namespace LandeBex.Models
{
    /// <summary>
    /// This class wraps the nasty binary structs and provides a simple data model to interface with DLX
    /// </summary>
    public class BeamPresetMetaWrapper
    {
        /// <summary>
        /// Exposes the array itself, not a copy. Edits made through it show up in the next toBytes
        /// call.
        /// </summary>
        public SerializableStructs.beam_input_meta_t[] InputMetas
        {
            get { return inputMetas; }
            set { inputMetas = value; }
        }

        /// <summary>
        /// Handles all details to do with audience, beams... except for beam contents themselves
        /// </summary>
        public SerializableStructs.beam_control_meta_t BeamControlMeta
        {
            get { return beamControlMeta; }
            set { beamControlMeta = value; }
        }

        /// <summary>
        /// These three structs are the whole payload. basicMeta is reachable only through
        /// fromBytes, fromPreset and load, not through a property.
        /// </summary>
        SerializableStructs.beam_preset_basic_meta_t basicMeta;
        SerializableStructs.beam_input_meta_t[] inputMetas;
        SerializableStructs.beam_control_meta_t beamControlMeta;

        /// <summary>
        /// Fixed at construction and never changed. It can differ from
        /// preset.Parent.NumberOfInputs, which load() uses as its loop bound.
        /// </summary>
        int numberOfInputs;

        /// <summary>
        /// numberOfInputs fixes how many input blocks fromBytes, toBytes and size() expect. It must
        /// match the device's input count, or every block after the inputs is read at the wrong
        /// offset.
        /// </summary>
        public BeamPresetMetaWrapper(int numberOfInputs)
        {
            this.numberOfInputs = numberOfInputs;
        }

        /// <summary>
        /// Reads the device layout in a fixed order: the basic meta struct first, then
        /// numberOfInputs input structs packed back to back, then one beam control struct. The
        /// array must hold at least size() bytes, or Array.Copy throws ArgumentException. Bytes
        /// past that length are ignored.
        /// </summary>
        public void fromBytes(byte[] bytes)
        {
            int offset;
            // Extract basic meta struct
            offset = Marshal.SizeOf(typeof(SerializableStructs.beam_preset_basic_meta_t));
            // offset takes the basic meta size and is reused as the start of the input block. Its
            // name and its value must stay tied to that struct's size.
            byte[] basicMetaBytes = new byte[offset];
            Array.Copy(bytes, basicMetaBytes, offset);
            basicMeta = DeserializeMsg<SerializableStructs.beam_preset_basic_meta_t>(basicMetaBytes);
            // Extract input metas
            int inputSize = Marshal.SizeOf(typeof(SerializableStructs.beam_input_meta_t));
            // If loaded a preset before parsing the settings, this would be yet undefined
            inputMetas = new SerializableStructs.beam_input_meta_t[numberOfInputs];
            // One scratch buffer is reused for every input. Reuse is fine only because
            // DeserializeMsg copies it into unmanaged memory before the next Array.Copy overwrites
            // it.
            byte[] inputMetaBytes = new byte[inputSize];
            for (int input = 0; input < numberOfInputs; input++)
            {
                // Input n starts at basicSize + n * inputSize. For example, with a basic size of
                // 100, an input size of 300 and n = 2, it starts at 100 + 600 = 700.
                Array.Copy(bytes, offset + input * inputSize, inputMetaBytes, 0, inputSize);
                inputMetas[input] = DeserializeMsg<SerializableStructs.beam_input_meta_t>(inputMetaBytes);
            }
            // Extract beam control meta struct
            int beamControlSize = Marshal.SizeOf(typeof(SerializableStructs.beam_control_meta_t));
            byte[] beamControlBytes = new byte[beamControlSize];
            // The beam control block follows the last input directly, with no padding between the
            // blocks. Using 100, 300 and four inputs, it starts at 100 + 1200 = 1300.
            Array.Copy(bytes, offset + numberOfInputs * inputSize, beamControlBytes, 0, beamControlSize);
            beamControlMeta = DeserializeMsg<SerializableStructs.beam_control_meta_t>(beamControlBytes);
        }

        /// <summary>
        /// Serializes this instance into a byte array
        /// </summary>
        /// <returns>The serialized meta struct</returns>
        public byte[] toBytes()
        {
            // toBytes must produce exactly the layout fromBytes reads, and the same total size()
            // reports. Change all three together.
            int basicMetaSize, inputSize, beamControlSize;
            // Basic meta
            basicMetaSize = Marshal.SizeOf(typeof(SerializableStructs.beam_preset_basic_meta_t));
            // Inputs
            inputSize = Marshal.SizeOf(typeof(SerializableStructs.beam_input_meta_t));
            // Beam control
            beamControlSize = Marshal.SizeOf(typeof(SerializableStructs.beam_control_meta_t));
            // metaSize is basicSize + numberOfInputs * inputSize + beamControlSize, so a stored
            // preset grows linearly with the input count the instance was built with.
            int metaSize = basicMetaSize + numberOfInputs * inputSize + beamControlSize;
            byte[] metaBytes = new byte[metaSize];
            // The first basicMetaSize bytes of the serialized basic struct are copied. If
            // SerializeHelper returned fewer bytes, Array.Copy would throw.
            Array.Copy(SerializeHelper.SerializeMessage(basicMeta), metaBytes, basicMetaSize);
            for (int i = 0; i < numberOfInputs; i++)
            {
                // inputMetas must hold at least numberOfInputs entries before this runs, normally
                // filled by fromPreset or fromBytes. A null or shorter array throws here.
                Array.Copy(SerializeHelper.SerializeMessage(inputMetas[i]), 0, metaBytes, basicMetaSize + i * inputSize, inputSize);
            }

            // Written at the same offset fromBytes reads it from, directly after the last input
            // slot.
            Array.Copy(SerializeHelper.SerializeMessage(beamControlMeta), 0, metaBytes, basicMetaSize + numberOfInputs * inputSize, beamControlSize);
            return metaBytes;
        }

        /// <summary>
        /// Gets all needed info from the actual preset
        /// </summary>
        /// <param name="preset">Currently selected preset</param>
        public void fromPreset(BeamPreset preset)
        {
            // The name is right-padded with spaces to at least 40 characters; longer names are not
            // cut here. load() trims the trailing spaces off again, so a name that really ends in
            // spaces does not survive a round trip.
            basicMeta.name = preset.Name.PadRight(40);
            // The date is written in German culture format, for example "31.12.2020 23:59:59", and
            // padded to at least 20 characters. load() parses it with the same culture, so both
            // sides must change together.
            basicMeta.changeDate = preset.ModificationDate.ToString(CultureInfo.CreateSpecificCulture("de-DE")).PadRight(20);
            // The note is padded to at least 40 characters, like the name, and trimmed again on
            // load.
            basicMeta.note = preset.Note.PadRight(40);
            // Always a fresh array of numberOfInputs entries. preset.Inputs must hold at least
            // that many entries, or indexing input - 1 throws.
            inputMetas = new SerializableStructs.beam_input_meta_t[numberOfInputs];
            for (int input = 1; input <= numberOfInputs; input++)
            {
                SerializableStructs.beam_input_meta_t inputMeta = new SerializableStructs.beam_input_meta_t();
                inputMeta.name = preset.Inputs[input - 1].Name.PadRight(20);
                inputMeta.priorityThreshold = preset.Inputs[input - 1].FallbackThreshold;
                inputMeta.equalizer.iirBypassed = preset.Inputs[input - 1].Equalizer.IIRBypassed;
                inputMeta.equalizer.firBypassed = preset.Inputs[input - 1].Equalizer.FIRBypassed;
                // The array is sized from the data sheet filter count, not from the preset's list.
                // If the preset holds more IIR filters than the data sheet allows, the loop below
                // writes past the end and throws IndexOutOfRangeException.
                inputMeta.equalizer.iirFilters = new SerializableStructs.filter_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                // Slots beyond the preset's filter count stay default. That means activated false,
                // gain 0 and frequency 0, which load() treats as an empty slot and skips.
                for (int filter = 0; filter < preset.Inputs[input - 1].Equalizer.IIRFilters.Count; filter++)
                {
                    Filter currentFilter = preset.Inputs[input - 1].Equalizer.IIRFilters[filter];
                    inputMeta.equalizer.iirFilters[filter].activated = currentFilter.Activated;
                    inputMeta.equalizer.iirFilters[filter].f_c = currentFilter.Frequency;
                    inputMeta.equalizer.iirFilters[filter].g = currentFilter.Gain;
                    inputMeta.equalizer.iirFilters[filter].q = currentFilter.QualityFactor;
                    inputMeta.equalizer.iirFilters[filter].isProtected = currentFilter.IsProtected;

                    // The order of the is-checks matters only if these filter classes inherit from
                    // each other. A filter matching none of them keeps the default kind value of
                    // the struct.
                    if (currentFilter is PeakFilter)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Peak;
                    else if (currentFilter is CrossoverLowpass)
                    {
                        CrossoverLowpass filterAsXOverLp = currentFilter as CrossoverLowpass;
                        // Each crossover maps to one kind per slope. At 12 dB per octave the
                        // characteristic is not stored, so load() always restores it as
                        // Butterworth on beams and leaves it at the constructor default on inputs.
                        switch (filterAsXOverLp.Slope)
                        {
                            // A slope or characteristic not listed in these switches leaves kind
                            // at its default, with no error.
                            case Enums.SlopeEnum._12dbPerOctave:
                                inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_12dB;
                                break;
                            case Enums.SlopeEnum._24dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._36dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._48dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff;
                                        break;
                                }
                                break;
                        }
                    }
                    else if (currentFilter is CrossoverHighpass)
                    {
                        CrossoverHighpass filterAsXOverHp = currentFilter as CrossoverHighpass;
                        switch (filterAsXOverHp.Slope)
                        {
                            case Enums.SlopeEnum._12dbPerOctave:
                                inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_12dB;
                                break;
                            case Enums.SlopeEnum._24dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._36dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._48dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff;
                                        break;
                                }
                                break;
                        }
                    }
                    else if (currentFilter is NotchFilter)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Notch;
                    else if (currentFilter is Bandpass)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Bandpass;
                    else if (currentFilter is LowShelf)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.LowShelf;
                    else if (currentFilter is HighShelf)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.HighShelf;
                    else if (currentFilter is Allpass)
                        inputMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Allpass;
                }

                // The FIR slots are sized from the data sheet in the same way as the IIR slots
                // above, with the same overflow rule.
                inputMeta.equalizer.firFilters = new SerializableStructs.filter_t[preset.Parent.DataSheet.NumberOfFIRFilters];
                for (int filter = 0; filter < preset.Inputs[input - 1].Equalizer.FIRFilters.Count; filter++)
                {
                    Filter currentFilter = preset.Inputs[input - 1].Equalizer.FIRFilters[filter];
                    inputMeta.equalizer.firFilters[filter].activated = currentFilter.Activated;
                    inputMeta.equalizer.firFilters[filter].f_c = currentFilter.Frequency;
                    inputMeta.equalizer.firFilters[filter].g = currentFilter.Gain;
                    inputMeta.equalizer.firFilters[filter].q = currentFilter.QualityFactor;
                    inputMeta.equalizer.firFilters[filter].isProtected = currentFilter.IsProtected;

                    // On the FIR path, the plain Lowpass and Highpass classes are stored as the 12
                    // dB kinds, and crossovers are only mapped for 24, 36 and 48 dB. When loaded
                    // back, the 12 dB kinds come back as CrossoverLowpass and CrossoverHighpass,
                    // not as the plain classes.
                    if (currentFilter is PeakFilter)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Peak;
                    else if (currentFilter is Lowpass)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_12dB;
                    else if (currentFilter is CrossoverLowpass)
                    {
                        CrossoverLowpass filterAsXOverLp = currentFilter as CrossoverLowpass;
                        switch (filterAsXOverLp.Slope)
                        {
                            case Enums.SlopeEnum._24dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._36dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._48dbPerOctave:
                                switch (filterAsXOverLp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff;
                                        break;
                                }
                                break;
                        }
                    }
                    else if (currentFilter is Highpass)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_12dB;
                    else if (currentFilter is CrossoverHighpass)
                    {
                        CrossoverHighpass filterAsXOverHp = currentFilter as CrossoverHighpass;
                        switch (filterAsXOverHp.Slope)
                        {
                            case Enums.SlopeEnum._24dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._36dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff;
                                        break;
                                }
                                break;
                            case Enums.SlopeEnum._48dbPerOctave:
                                switch (filterAsXOverHp.Characteristic)
                                {
                                    case Enums.CharacteristicEnum.Butterworth:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Butterworth;
                                        break;
                                    case Enums.CharacteristicEnum.Bessel:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Bessel;
                                        break;
                                    case Enums.CharacteristicEnum.LinkwitzRiley:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Linkwitz;
                                        break;
                                    case Enums.CharacteristicEnum.Tschebyscheff:
                                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff;
                                        break;
                                }
                                break;
                        }
                    }
                    else if (currentFilter is NotchFilter)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Notch;
                    else if (currentFilter is Bandpass)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Bandpass;
                    else if (currentFilter is LowShelf)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.LowShelf;
                    else if (currentFilter is HighShelf)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.HighShelf;
                    else if (currentFilter is BrickHighpass)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.BrickHighpass;
                    else if (currentFilter is BrickLowpass)
                        inputMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.BrickLowpass;
                }

                // These three equalizer flags are stored per input, independent of the filter
                // slots, and load() restores them only after both filter lists are rebuilt.
                inputMeta.equalizer.areCoefficientsProtected = preset.Inputs[input - 1].Equalizer.AreCoefficientsProtected;
                inputMeta.equalizer.firType = preset.Inputs[input - 1].Equalizer.FirType;
                inputMeta.equalizer.isWindowActivated = preset.Inputs[input - 1].Equalizer.IsWindowActivated;

                // Scalar input settings are copied one-to-one. load() reads back the same fields.
                inputMeta.delay = preset.Inputs[input - 1].Delay;
                inputMeta.level = preset.Inputs[input - 1].Level;
                inputMeta.phaseReversed = preset.Inputs[input - 1].PhaseReversed;
                inputMeta.mute = preset.Inputs[input - 1].MuteActivated;
                inputMetas[input - 1] = inputMeta;
            }

            // Replaced whole, so no beam, audience or limiter value from an earlier fromBytes
            // survives a fromPreset.
            beamControlMeta = new SerializableStructs.beam_control_meta_t();
            beamControlMeta.audience.height = preset.AudienceParameters.Height;
            beamControlMeta.audience.depth = preset.AudienceParameters.Depth;
            beamControlMeta.audience.listeningHeight = preset.AudienceParameters.ListeningHeight;
            beamControlMeta.mechanical.xPos = preset.MechanicalParameters.XPositionCenter;
            beamControlMeta.mechanical.yPosCenter = preset.MechanicalParameters.YPositionCenter;
            beamControlMeta.mechanical.mechanicalTiltAngle = preset.MechanicalParameters.TiltAngle;
            beamControlMeta.mechanical.upsideDown = preset.MechanicalParameters.UpsideDown;
            // The device layout always holds four beam slots, whatever the preset holds. Preset
            // beams beyond four are not written, and unused slots are written as default structs
            // with beamActivated false.
            beamControlMeta.beams = new SerializableStructs.beam_meta_t[4];
            for (int beam = 1; beam <= 4; beam++)
            {
                SerializableStructs.beam_meta_t beamMeta = new SerializableStructs.beam_meta_t();
                // The filter arrays are allocated even for unused beams, so every slot serializes
                // with the data sheet's filter counts.
                beamMeta.equalizer.iirFilters = new SerializableStructs.filter_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                beamMeta.equalizer.firFilters = new SerializableStructs.filter_t[preset.Parent.DataSheet.NumberOfFIRFilters];
                // Beam slots the preset does not fill keep their zeroed filter arrays and default
                // values. load() skips them because beamActivated is false.
                if (beam <= preset.BeamParameters.Beams.Count)
                {
                    beamMeta.beamAngle = preset.BeamParameters.Beams[beam - 1].Angle;
                    beamMeta.beamOpeningAngle = preset.BeamParameters.Beams[beam - 1].OpeningAngleDelay;
                    beamMeta.beamFocusDistance = preset.BeamParameters.Beams[beam - 1].FocusDistance;
                    beamMeta.beamLevel = preset.BeamParameters.Beams[beam - 1].Level;
                    beamMeta.speakerCount = preset.BeamParameters.Beams[beam - 1].SpeakerNumber;
                    beamMeta.beamActivated = preset.BeamParameters.Beams[beam - 1].Activated;
                    // IIR
                    beamMeta.equalizer.iirBypassed = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.IIRBypassed;
                    beamMeta.equalizer.firBypassed = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.FIRBypassed;
                    for (int filter = 0; filter < preset.BeamParameters.Beams[beam - 1].BeamEqualizer.IIRFilters.Count; filter++)
                    {
                        // The values stored per slot come from the BeamFilter itself, while the
                        // kind comes from its first inner filter.
                        BeamFilter currentFilter = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.IIRFilters[filter];
                        beamMeta.equalizer.iirFilters[filter].activated = currentFilter.Activated;
                        beamMeta.equalizer.iirFilters[filter].f_c = currentFilter.Frequency;
                        beamMeta.equalizer.iirFilters[filter].g = currentFilter.Gain;
                        beamMeta.equalizer.iirFilters[filter].q = currentFilter.QualityFactor;
                        beamMeta.equalizer.iirFilters[filter].isProtected = currentFilter.IsProtected;

                        // A beam filter stores its kind on the first entry of its Filters list. If
                        // that list is empty, filterBase is null, every is-check fails and kind
                        // keeps its default value.
                        Filter filterBase = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.IIRFilters[filter].Filters.FirstOrDefault();

                        if (filterBase is PeakFilter)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Peak;
                        else if (filterBase is CrossoverLowpass)
                        {
                            CrossoverLowpass filterAsXOverLp = filterBase as CrossoverLowpass;
                            switch (filterAsXOverLp.Slope)
                            {
                                case Enums.SlopeEnum._12dbPerOctave:
                                    beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_12dB;
                                    break;
                                case Enums.SlopeEnum._24dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._36dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._48dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                            }
                        }
                        else if (filterBase is CrossoverHighpass)
                        {
                            CrossoverHighpass filterAsXOverHp = filterBase as CrossoverHighpass;
                            switch (filterAsXOverHp.Slope)
                            {
                                case Enums.SlopeEnum._12dbPerOctave:
                                    beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_12dB;
                                    break;
                                case Enums.SlopeEnum._24dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._36dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._48dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                            }
                        }
                        else if (filterBase is NotchFilter)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Notch;
                        else if (filterBase is Bandpass)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Bandpass;
                        else if (filterBase is LowShelf)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.LowShelf;
                        else if (filterBase is HighShelf)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.HighShelf;
                        else if (filterBase is Allpass)
                            beamMeta.equalizer.iirFilters[filter].kind = SerializableStructs.kind_t.Allpass;
                    }
                    // The beam FIR slots follow the same pattern as the IIR slots above, with the
                    // brick kinds added and Allpass left out.
                    for (int filter = 0; filter < preset.BeamParameters.Beams[beam - 1].BeamEqualizer.FIRFilters.Count; filter++)
                    {
                        BeamFilter currentFilter = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.FIRFilters[filter];
                        beamMeta.equalizer.firFilters[filter].activated = currentFilter.Activated;
                        beamMeta.equalizer.firFilters[filter].f_c = currentFilter.Frequency;
                        beamMeta.equalizer.firFilters[filter].g = currentFilter.Gain;
                        beamMeta.equalizer.firFilters[filter].q = currentFilter.QualityFactor;
                        beamMeta.equalizer.firFilters[filter].isProtected = currentFilter.IsProtected;

                        Filter filterBase = preset.BeamParameters.Beams[beam - 1].BeamEqualizer.FIRFilters[filter].Filters.FirstOrDefault();
                        if (filterBase is PeakFilter)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Peak;
                        else if (filterBase is CrossoverLowpass)
                        {
                            CrossoverLowpass filterAsXOverLp = filterBase as CrossoverLowpass;
                            switch (filterAsXOverLp.Slope)
                            {
                                case Enums.SlopeEnum._12dbPerOctave:
                                    beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_12dB;
                                    break;
                                case Enums.SlopeEnum._24dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._36dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._48dbPerOctave:
                                    switch (filterAsXOverLp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                            }
                        }
                        else if (filterBase is CrossoverHighpass)
                        {
                            CrossoverHighpass filterAsXOverHp = filterBase as CrossoverHighpass;
                            switch (filterAsXOverHp.Slope)
                            {
                                case Enums.SlopeEnum._12dbPerOctave:
                                    beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_12dB;
                                    break;
                                case Enums.SlopeEnum._24dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._36dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                                case Enums.SlopeEnum._48dbPerOctave:
                                    switch (filterAsXOverHp.Characteristic)
                                    {
                                        case Enums.CharacteristicEnum.Butterworth:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Butterworth;
                                            break;
                                        case Enums.CharacteristicEnum.Bessel:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Bessel;
                                            break;
                                        case Enums.CharacteristicEnum.LinkwitzRiley:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Linkwitz;
                                            break;
                                        case Enums.CharacteristicEnum.Tschebyscheff:
                                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff;
                                            break;
                                    }
                                    break;
                            }
                        }
                        else if (filterBase is NotchFilter)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Notch;
                        else if (filterBase is Bandpass)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.Bandpass;
                        else if (filterBase is LowShelf)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.LowShelf;
                        else if (filterBase is HighShelf)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.HighShelf;
                        else if (filterBase is BrickHighpass)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.BrickHighpass;
                        else if (filterBase is BrickLowpass)
                            beamMeta.equalizer.firFilters[filter].kind = SerializableStructs.kind_t.BrickLowpass;
                    }
                }
                beamControlMeta.beams[beam - 1] = beamMeta;
            }
            // The limiter is read from the first output only. preset.Outputs must not be empty.
            // Other outputs' limiters are not stored.
            beamControlMeta.limiter.limiter_is_protected = preset.Outputs[0].Limiter.IsProtected;
            beamControlMeta.limiter.peak_activated = preset.Outputs[0].Limiter.Peak_Activated;
            beamControlMeta.limiter.peak_decay = preset.Outputs[0].Limiter.Peak_Release;
            beamControlMeta.limiter.peak_hold = preset.Outputs[0].Limiter.Peak_Hold;
            beamControlMeta.limiter.peak_ratio = preset.Outputs[0].Limiter.Peak_Ratio;
            beamControlMeta.limiter.peak_soft_knee = preset.Outputs[0].Limiter.Peak_SoftKnee;
            beamControlMeta.limiter.peak_threshold = preset.Outputs[0].Limiter.Peak_Threshold;
            beamControlMeta.limiter.rms_activated = preset.Outputs[0].Limiter.RMS_Activated;
            beamControlMeta.limiter.rms_attack = preset.Outputs[0].Limiter.RMS_Attack;
            beamControlMeta.limiter.rms_decay = preset.Outputs[0].Limiter.RMS_Release;
            beamControlMeta.limiter.rms_hold = preset.Outputs[0].Limiter.RMS_Hold;
            beamControlMeta.limiter.rms_ratio = preset.Outputs[0].Limiter.RMS_Ratio;
            beamControlMeta.limiter.rms_soft_knee = preset.Outputs[0].Limiter.RMS_SoftKnee;
            beamControlMeta.limiter.rms_threshold = preset.Outputs[0].Limiter.RMS_Threshold;
            // The optimization settings sit in the beam control block after the limiter. load()
            // restores them just before the beam outputs are recomputed.
            beamControlMeta.optimization = preset.BeamParameters.OptimizationStrength;
            beamControlMeta.optimizationType = preset.BeamParameters.OptimizationType;
        }

        /// <summary>
        /// Loads the data from meta into the preset, thus making DLX activate its own entry
        /// </summary>
        /// <param name="preset">Current preset</param>
        public void load(BeamPreset preset)
        {
            // Trimming removes the padding fromPreset added. The stored name has no terminator
            // handling here beyond whatever the struct marshalling does.
            preset.Name = basicMeta.name.TrimEnd();
            try
            {
                // The date must parse in German culture. A failure does not stop the load: it
                // leaves ModificationDate unchanged and only posts a message.
                preset.ModificationDate = DateTime.Parse(basicMeta.changeDate, CultureInfo.CreateSpecificCulture("de-DE"));
            }
            catch (Exception)
            {
                // Messages is changed through the dispatcher because load() can run off the UI
                // thread and the collection is shown in the UI.
                Message msg = new Message(Message.MessageType.error, new object[] { Properties.Resources.ChangeDateCouldNotBeParsed }, new object[0]);
                msg.Status = Message.MessageStatus.error;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    preset.Parent.Messages.Add(msg);
                });
            }
            preset.Note = basicMeta.note.TrimEnd();

            // This loop uses the parent's input count, while inputMetas was sized from
            // numberOfInputs. The two must agree, or this loop throws or leaves inputs untouched.
            for (int input = 1; input <= preset.Parent.NumberOfInputs; input++)
            {
                preset.Inputs[input - 1].Name = inputMetas[input - 1].name.TrimEnd();
                preset.Inputs[input - 1].FallbackThreshold = inputMetas[input - 1].priorityThreshold;
                preset.Inputs[input - 1].Delay = inputMetas[input - 1].delay;
                preset.Inputs[input - 1].Level = inputMetas[input - 1].level;
                preset.Inputs[input - 1].PhaseReversed = inputMetas[input - 1].phaseReversed;
                preset.Inputs[input - 1].MuteActivated = inputMetas[input - 1].mute;

                preset.Inputs[input - 1].Equalizer.IIRBypassed = inputMetas[input - 1].equalizer.iirBypassed;
                preset.Inputs[input - 1].Equalizer.FIRBypassed = inputMetas[input - 1].equalizer.firBypassed;
                // Filter collections are cleared and filled only on the UI dispatcher because they
                // are bound to WPF views. Invoke blocks until each change is done, so the order is
                // kept.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    preset.Inputs[input - 1].Equalizer.IIRFilters.Clear();
                });
                // The IIR numbering is reset after the list is emptied, so the filters added below
                // are numbered from the start again.
                preset.Inputs[input - 1].Equalizer.ResetIIRNumbers();
                for (int filter = 0; filter < preset.Parent.DataSheet.NumberOfIIRFilters; filter++)
                {
                    // A slot counts as used if it is activated or has a non-zero gain or
                    // frequency. A filter that is deactivated, at 0 dB and at 0 Hz is therefore
                    // dropped on load.
                    if ((inputMetas[input - 1].equalizer.iirFilters[filter].activated)
                        || (inputMetas[input - 1].equalizer.iirFilters[filter].g != 0.0)
                        || (inputMetas[input - 1].equalizer.iirFilters[filter].f_c != 0))
                    {
                        Filter currentFilter;
                        // The kind value decides the filter class. Slope and characteristic are
                        // set after construction, so the constructor defaults apply to the 12 dB
                        // cases and to non-crossover filters.
                        switch (inputMetas[input - 1].equalizer.iirFilters[filter].kind)
                        {
                            case SerializableStructs.kind_t.Lowpass_12dB:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._12dbPerOctave;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_12dB:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._12dbPerOctave;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Peak:
                                currentFilter = new PeakFilter(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.LowShelf:
                                currentFilter = new LowShelf(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.HighShelf:
                                currentFilter = new HighShelf(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.Notch:
                                currentFilter = new NotchFilter(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.Allpass:
                                currentFilter = new Allpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            // Bandpass has no case of its own; it and any kind value not listed
                            // above load as a Bandpass.
                            default:
                                currentFilter = new Bandpass(Filter.KindEnum.IIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                        }
                        // The slot values are applied after the class is chosen and before the
                        // filter is added, so the filter enters the collection fully set.
                        currentFilter.Activated = inputMetas[input - 1].equalizer.iirFilters[filter].activated;
                        currentFilter.Frequency = inputMetas[input - 1].equalizer.iirFilters[filter].f_c;
                        currentFilter.Gain = inputMetas[input - 1].equalizer.iirFilters[filter].g;
                        currentFilter.QualityFactor = inputMetas[input - 1].equalizer.iirFilters[filter].q;
                        currentFilter.IsProtected = inputMetas[input - 1].equalizer.iirFilters[filter].isProtected;
                        // The lambda captures currentFilter and input. That is safe only because
                        // Invoke runs synchronously before the loop moves on.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            preset.Inputs[input - 1].Equalizer.IIRFilters.Add(currentFilter);
                        });
                    }
                }
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    preset.Inputs[input - 1].Equalizer.FIRFilters.Clear();
                });
                // The FIR slots are rebuilt with the same used-slot test as the IIR slots. There
                // is no ResetIIRNumbers here, since the reset above is IIR only.
                for (int filter = 0; filter < preset.Parent.DataSheet.NumberOfFIRFilters; filter++)
                {
                    if ((inputMetas[input - 1].equalizer.firFilters[filter].activated)
                        || (inputMetas[input - 1].equalizer.firFilters[filter].g != 0.0)
                        || (inputMetas[input - 1].equalizer.firFilters[filter].f_c != 0))
                    {
                        Filter currentFilter;
                        switch (inputMetas[input - 1].equalizer.firFilters[filter].kind)
                        {
                            case SerializableStructs.kind_t.Lowpass_12dB:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._12dbPerOctave;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Butterworth:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Bessel:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Linkwitz:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff:
                                currentFilter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverLowpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverLowpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_12dB:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._12dbPerOctave;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._24dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._36dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Butterworth:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Butterworth;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Bessel:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Bessel;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Linkwitz:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                break;
                            case SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff:
                                currentFilter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                (currentFilter as CrossoverHighpass).Slope = Enums.SlopeEnum._48dbPerOctave;
                                (currentFilter as CrossoverHighpass).Characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                break;
                            case SerializableStructs.kind_t.Peak:
                                currentFilter = new PeakFilter(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.LowShelf:
                                currentFilter = new LowShelf(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.HighShelf:
                                currentFilter = new HighShelf(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.Notch:
                                currentFilter = new NotchFilter(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.Bandpass:
                                currentFilter = new Bandpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            case SerializableStructs.kind_t.BrickLowpass:
                                currentFilter = new BrickLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                            // BrickHighpass has no case of its own; it and any kind not listed
                            // above, including Allpass, load as BrickHighpass on the FIR path.
                            default:
                                currentFilter = new BrickHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[input - 1].Equalizer);
                                break;
                        }
                        currentFilter.Activated = inputMetas[input - 1].equalizer.firFilters[filter].activated;
                        currentFilter.Frequency = inputMetas[input - 1].equalizer.firFilters[filter].f_c;
                        currentFilter.Gain = inputMetas[input - 1].equalizer.firFilters[filter].g;
                        currentFilter.QualityFactor = inputMetas[input - 1].equalizer.firFilters[filter].q;
                        currentFilter.IsProtected = inputMetas[input - 1].equalizer.firFilters[filter].isProtected;
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            preset.Inputs[input - 1].Equalizer.FIRFilters.Add(currentFilter);
                        });
                    }
                }
                // These are set after the FIR list is rebuilt, which matters if their setters
                // recompute from the current filters.
                preset.Inputs[input - 1].Equalizer.IsWindowActivated = inputMetas[input - 1].equalizer.isWindowActivated;
                preset.Inputs[input - 1].Equalizer.AreCoefficientsProtected = inputMetas[input - 1].equalizer.areCoefficientsProtected;
                preset.Inputs[input - 1].Equalizer.FirType = inputMetas[input - 1].equalizer.firType;
            }

            preset.AudienceParameters.Height = beamControlMeta.audience.height;
            preset.AudienceParameters.Depth = beamControlMeta.audience.depth;
            preset.AudienceParameters.ListeningHeight = beamControlMeta.audience.listeningHeight;
            // If the stored column position lies beyond the audience depth, the depth is raised to
            // the rounded position plus one. For example, xPos 12.4 against a depth of 10 gives a
            // depth of 13. This has to happen before XPositionCenter is set, in case the setter
            // checks against the depth.
            if (beamControlMeta.mechanical.xPos > preset.AudienceParameters.Depth)
                preset.AudienceParameters.Depth = Math.Round(beamControlMeta.mechanical.xPos) + 1;
            preset.MechanicalParameters.XPositionCenter = beamControlMeta.mechanical.xPos;
            // The same rule for height: yPosCenter 5.6 against a height of 4 gives a height of 7.
            // It is applied before YPositionCenter is assigned.
            if (beamControlMeta.mechanical.yPosCenter > preset.AudienceParameters.Height)
                preset.AudienceParameters.Height = Math.Round(beamControlMeta.mechanical.yPosCenter) + 1;
            preset.MechanicalParameters.YPositionCenter = beamControlMeta.mechanical.yPosCenter;
            preset.MechanicalParameters.TiltAngle = beamControlMeta.mechanical.mechanicalTiltAngle;
            preset.MechanicalParameters.UpsideDown = beamControlMeta.mechanical.upsideDown;

            // BEAMS
            List<Beam> new_beams = new List<Beam>();
            // The number of beams read is the BeamDataSheet's NumberOfBeams. It must not exceed
            // the four slots in the stored layout, and the cast fails if the data sheet is not a
            // BeamDataSheet.
            for (int beam = 1; beam <= (preset.Parent.DataSheet as BeamDataSheet).NumberOfBeams; beam++)
            {
                // Beams are built detached and collected in new_beams, so the preset's live
                // collection is swapped only once at the end.
                Beam dummyBeam = new Beam(preset.BeamParameters);
                dummyBeam.Activated = beamControlMeta.beams[beam - 1].beamActivated;
                // Only activated beams are kept. An inactive slot drops out entirely, so beam
                // positions in the preset can shift relative to the stored slots.
                if (dummyBeam.Activated)
                {
                    dummyBeam.Angle = beamControlMeta.beams[beam - 1].beamAngle;
                    dummyBeam.OpeningAngleDelay = beamControlMeta.beams[beam - 1].beamOpeningAngle;
                    dummyBeam.FocusDistance = beamControlMeta.beams[beam - 1].beamFocusDistance;
                    dummyBeam.Level = beamControlMeta.beams[beam - 1].beamLevel;
                    dummyBeam.SpeakerNumber = beamControlMeta.beams[beam - 1].speakerCount;
                    dummyBeam.BeamEqualizer.IIRBypassed = beamControlMeta.beams[beam - 1].equalizer.iirBypassed;
                    dummyBeam.BeamEqualizer.FIRBypassed = beamControlMeta.beams[beam - 1].equalizer.firBypassed;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        dummyBeam.BeamEqualizer.IIRFilters.Clear();
                    });
                    for (int filter = 0; filter < preset.Parent.DataSheet.NumberOfIIRFilters; filter++)
                    {
                        if ((beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].activated)
                            || (beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].g != 0.0)
                            || (beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].f_c != 0))
                        {
                            BeamFilter currentFilter;
                            // These defaults apply to any kind without its own case: Lowpass, 12
                            // dB, Butterworth. Peak, shelf, notch and allpass kinds keep the
                            // default slope and characteristic, which those templates are expected
                            // to ignore.
                            Enums.TemplateFilterEnum template = Enums.TemplateFilterEnum.Lowpass;
                            Enums.SlopeEnum slope = Enums.SlopeEnum._12dbPerOctave;
                            Enums.CharacteristicEnum characteristic = Enums.CharacteristicEnum.Butterworth;
                            switch (beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].kind)
                            {
                                case SerializableStructs.kind_t.Lowpass_12dB:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._12dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_12dB:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._12dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Peak:
                                    template = Enums.TemplateFilterEnum.Peak;
                                    break;
                                case SerializableStructs.kind_t.LowShelf:
                                    template = Enums.TemplateFilterEnum.LowShelf;
                                    break;
                                case SerializableStructs.kind_t.HighShelf:
                                    template = Enums.TemplateFilterEnum.HighShelf;
                                    break;
                                case SerializableStructs.kind_t.Notch:
                                    template = Enums.TemplateFilterEnum.Notch;
                                    break;
                                case SerializableStructs.kind_t.Allpass:
                                    template = Enums.TemplateFilterEnum.Allpass;
                                    break;
                            }
                            // BeamFilter takes its template at construction, and slope and
                            // characteristic are set afterwards. The last argument is passed as
                            // false, the same for every loaded filter.
                            currentFilter = new BeamFilter(Filter.KindEnum.IIRFilter, template, dummyBeam.BeamEqualizer, false);
                            currentFilter.Slope = slope;
                            currentFilter.Characteristic = characteristic;
                            currentFilter.Activated = beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].activated;
                            currentFilter.Frequency = beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].f_c;
                            currentFilter.Gain = beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].g;
                            currentFilter.QualityFactor = beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].q;
                            currentFilter.IsProtected = beamControlMeta.beams[beam - 1].equalizer.iirFilters[filter].isProtected;
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                dummyBeam.BeamEqualizer.IIRFilters.Add(currentFilter);
                            });
                        }
                    }
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        dummyBeam.BeamEqualizer.FIRFilters.Clear();
                    });
                    for (int filter = 0; filter < preset.Parent.DataSheet.NumberOfFIRFilters; filter++)
                    {
                        if ((beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].activated)
                            || (beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].g != 0.0)
                            || (beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].f_c != 0))
                        {
                            BeamFilter currentFilter;
                            Enums.TemplateFilterEnum template = Enums.TemplateFilterEnum.Lowpass;
                            Enums.SlopeEnum slope = Enums.SlopeEnum._12dbPerOctave;
                            Enums.CharacteristicEnum characteristic = Enums.CharacteristicEnum.Butterworth;
                            switch (beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].kind)
                            {
                                case SerializableStructs.kind_t.Lowpass_12dB:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._12dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_24dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_36dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Lowpass_48dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Lowpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_12dB:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._12dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_24dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._24dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_36dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._36dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Butterworth:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Butterworth;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Bessel:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Bessel;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Linkwitz:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.LinkwitzRiley;
                                    break;
                                case SerializableStructs.kind_t.Highpass_48dB_Tschebyscheff:
                                    template = Enums.TemplateFilterEnum.Highpass;
                                    slope = Enums.SlopeEnum._48dbPerOctave;
                                    characteristic = Enums.CharacteristicEnum.Tschebyscheff;
                                    break;
                                case SerializableStructs.kind_t.Peak:
                                    template = Enums.TemplateFilterEnum.Peak;
                                    break;
                                case SerializableStructs.kind_t.LowShelf:
                                    template = Enums.TemplateFilterEnum.LowShelf;
                                    break;
                                case SerializableStructs.kind_t.HighShelf:
                                    template = Enums.TemplateFilterEnum.HighShelf;
                                    break;
                                case SerializableStructs.kind_t.Notch:
                                    template = Enums.TemplateFilterEnum.Notch;
                                    break;
                                case SerializableStructs.kind_t.Allpass:
                                    template = Enums.TemplateFilterEnum.Allpass;
                                    break;
                                case SerializableStructs.kind_t.Bandpass:
                                    template = Enums.TemplateFilterEnum.Bandpass;
                                    break;
                                case SerializableStructs.kind_t.BrickLowpass:
                                    template = Enums.TemplateFilterEnum.BrickLowpass;
                                    break;
                                case SerializableStructs.kind_t.BrickHighpass:
                                    template = Enums.TemplateFilterEnum.BrickHighpass;
                                    break;
                            }
                            // FIR beam filters use the same template construction as the IIR ones
                            // above.
                            currentFilter = new BeamFilter(Filter.KindEnum.FIRFilter, template, dummyBeam.BeamEqualizer, false);
                            currentFilter.Slope = slope;
                            currentFilter.Characteristic = characteristic;
                            currentFilter.Activated = beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].activated;
                            currentFilter.Frequency = beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].f_c;
                            currentFilter.Gain = beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].g;
                            currentFilter.QualityFactor = beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].q;
                            currentFilter.IsProtected = beamControlMeta.beams[beam - 1].equalizer.firFilters[filter].isProtected;
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                dummyBeam.BeamEqualizer.FIRFilters.Add(currentFilter);
                            });
                        }
                    }
                    // The beam is collected only after both filter lists are filled.
                    new_beams.Add(dummyBeam);
                }
            }
            // The whole collection is replaced on the dispatcher in one step, so bindings see a
            // single change instead of one per beam.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                preset.BeamParameters.Beams = new ObservableCollection<Beam>(new_beams);
            });
            // The limiter is restored only to the first output, matching what fromPreset stores.
            preset.Outputs[0].Limiter.IsProtected = beamControlMeta.limiter.limiter_is_protected;
            preset.Outputs[0].Limiter.Peak_Activated = beamControlMeta.limiter.peak_activated;
            preset.Outputs[0].Limiter.Peak_Release = beamControlMeta.limiter.peak_decay;
            preset.Outputs[0].Limiter.Peak_Hold = beamControlMeta.limiter.peak_hold;
            preset.Outputs[0].Limiter.Peak_Ratio = beamControlMeta.limiter.peak_ratio;
            preset.Outputs[0].Limiter.Peak_SoftKnee = beamControlMeta.limiter.peak_soft_knee;
            preset.Outputs[0].Limiter.Peak_Threshold = beamControlMeta.limiter.peak_threshold;
            preset.Outputs[0].Limiter.RMS_Activated = beamControlMeta.limiter.rms_activated;
            preset.Outputs[0].Limiter.RMS_Attack = beamControlMeta.limiter.rms_attack;
            preset.Outputs[0].Limiter.RMS_Release = beamControlMeta.limiter.rms_decay;
            preset.Outputs[0].Limiter.RMS_Hold = beamControlMeta.limiter.rms_hold;
            preset.Outputs[0].Limiter.RMS_Ratio = beamControlMeta.limiter.rms_ratio;
            preset.Outputs[0].Limiter.RMS_SoftKnee = beamControlMeta.limiter.rms_soft_knee;
            preset.Outputs[0].Limiter.RMS_Threshold = beamControlMeta.limiter.rms_threshold;
            preset.BeamParameters.OptimizationStrength = beamControlMeta.optimization;
            preset.BeamParameters.OptimizationType = beamControlMeta.optimizationType;
            // The beam outputs are recomputed only after the beams, limiter and optimization are
            // all in place. Then the output IIR numbering is reset, and the beam filters are
            // rebuilt last. Keep this order.
            preset.BeamParameters.updateBeamOutputs();
            foreach (Output output in preset.Outputs)
                output.Equalizer.ResetIIRNumbers();
            preset.BeamParameters.updateBeamFilters();
        }

        /// <summary>
        /// returns the size of the structs in this meta
        /// </summary>
        public int size()
        {
            // Basic meta
            int basicMetaSize = Marshal.SizeOf(typeof(SerializableStructs.beam_preset_basic_meta_t));
            // Inputs
            int inputSize = Marshal.SizeOf(typeof(SerializableStructs.beam_input_meta_t));
            // Beam control
            int beamControlSize = Marshal.SizeOf(typeof(SerializableStructs.beam_control_meta_t));
            // This must equal the length toBytes produces and the span fromBytes reads: basicSize
            // + numberOfInputs * inputSize + beamControlSize.
            return basicMetaSize + numberOfInputs * inputSize + beamControlSize;


        }

        #region private stuff
        /// <summary>
        /// Deserializes struct from byte array
        /// </summary>
        /// <typeparam name="T">Target type</typeparam>
        /// <param name="data">Data</param>
        /// <returns>Desrialized struct</returns>
        public static T DeserializeMsg<T>(byte[] data)
            where T : struct
        {
            // Marshal.SizeOf sets how many bytes are read. data must hold at least that many, or
            // Marshal.Copy throws.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr memory = Marshal.AllocHGlobal(size);

            // The bytes are copied into unmanaged memory, so PtrToStructure can apply the struct's
            // marshalling layout, including fixed strings and arrays.
            Marshal.Copy(data, 0, memory, size);
            T result = (T)Marshal.PtrToStructure(memory, typeof(T));

            // The buffer is freed only on the normal path. If PtrToStructure throws, the
            // allocation is not released.
            Marshal.FreeHGlobal(memory);

            return result;
        }
        #endregion
    }
}
