using LandeBex.Enums;
using LandeBex.Misc;
using static LandeBex.Misc.SerializableStructs;
using LandeBex.Properties;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;

namespace LandeBex.Models
{
    /// <summary>
    /// Holds one preset's metadata as marshalled structs and converts it to and from the flat
    /// device block and the preset model.
    /// </summary>
    public class PresetMetaWrapper
    {
        #region Fields
        private preset_basic_meta_t basicMeta;
        private input_meta_t[] inputMetas;
        private output_meta_t[] outputMetas;

        private int numberOfInputs;
        private int numberOfOutputs;
        #endregion

        #region Properties
        /// <summary>
        /// The setter replaces the array without checking its length. toBytes still writes
        /// numberOfInputs entries.
        /// </summary>
        public input_meta_t[] InputMetas { get => inputMetas; set => this.inputMetas = value; }
        /// <summary>
        /// The setter replaces the array without checking its length. toBytes still writes
        /// numberOfOutputs entries.
        /// </summary>
        public output_meta_t[] OutputMetas { get => outputMetas; set => this.outputMetas = value; }
        #endregion

        #region Constructors

        /// <summary>
        /// The channel counts fix the layout used by fromBytes, toBytes, size and fromPreset. The
        /// meta arrays stay null until fromBytes or fromPreset fills them.
        /// </summary>
        public PresetMetaWrapper(int numberOfInputs,int numberOfOutputs)
        {
            this.numberOfInputs = numberOfInputs;
            this.numberOfOutputs = numberOfOutputs;
        }       
        #endregion

        #region Methods
        /// <summary>
        /// Splits one flat block into the basic meta, then numberOfInputs input records, then
        /// numberOfOutputs output records, packed back to back with no gaps. bytes must be at least
        /// size() long, or Array.Copy throws ArgumentException. The channel counts come from the
        /// constructor and must match the layout the block was written with, because every later
        /// offset depends on them.
        /// </summary>
        public void fromBytes(byte[] bytes)
        {
            int preset_basic_meta_t_size = Marshal.SizeOf(typeof(preset_basic_meta_t));
            byte[] preset_basic_meta_t_byte = new byte[preset_basic_meta_t_size];
            // The basic meta always sits at offset 0 and takes exactly its marshalled size.
            Array.Copy(bytes, preset_basic_meta_t_byte, preset_basic_meta_t_size);
            basicMeta = DeserializeMsg<preset_basic_meta_t>(preset_basic_meta_t_byte);

            int input_meta_t_size = Marshal.SizeOf(typeof(input_meta_t));
            inputMetas = new input_meta_t[numberOfInputs];
            // One scratch buffer is reused for every input. DeserializeMsg returns a new struct
            // each time, so overwriting the buffer on the next pass leaves earlier entries
            // unchanged.
            byte[] input_meta_t_byte = new byte[input_meta_t_size];
            for (int i = 0; i < numberOfInputs; i++)
            {
                // The offset of input i is basicSize + i * inputSize. For example, with basicSize
                // 100 and inputSize 50, input 2 starts at byte 200.
                Array.Copy(bytes, preset_basic_meta_t_size + i * input_meta_t_size, input_meta_t_byte, 0, input_meta_t_size);
                inputMetas[i] = DeserializeMsg<input_meta_t>(input_meta_t_byte);
            }

            int output_meta_t_size = Marshal.SizeOf(typeof(output_meta_t));
            outputMetas = new output_meta_t[numberOfOutputs];
            byte[] output_meta_t_byte = new byte[output_meta_t_size];
            for (int i = 0; i < numberOfOutputs; i++)
            {
                // Outputs start after all inputs. The offset of output i is basicSize +
                // numberOfInputs * inputSize + i * outputSize. For example, 100 + 4*50 + 1*80 =
                // 380 for the second output with four inputs.
                Array.Copy(bytes, preset_basic_meta_t_size + numberOfInputs * input_meta_t_size + i * output_meta_t_size, output_meta_t_byte, 0, output_meta_t_size);
                outputMetas[i] = DeserializeMsg<output_meta_t>(output_meta_t_byte);
            }
        }

        /// <summary>
        /// Writes the exact reverse of fromBytes: basic meta, then inputs, then outputs, at the
        /// same offsets. The array length always equals size(). inputMetas and outputMetas must
        /// already hold at least numberOfInputs and numberOfOutputs entries, which fromBytes or
        /// fromPreset provide.
        /// </summary>
        public byte[] toBytes()
        {
            int preset_basic_meta_t_size = Marshal.SizeOf(typeof(preset_basic_meta_t));
            int input_meta_t_size = Marshal.SizeOf(typeof(input_meta_t));
            int output_meta_t_size = Marshal.SizeOf(typeof(output_meta_t));

            // Any byte range not written by the copies below stays zero.
            byte[] bytes = new byte[preset_basic_meta_t_size + numberOfInputs * input_meta_t_size + numberOfOutputs * output_meta_t_size];

            // Only the first preset_basic_meta_t_size bytes of the serialized form are taken, so
            // the region written here matches what fromBytes reads back at offset 0.
            Array.Copy(SerializeHelper.SerializeMessage(basicMeta), (Array)bytes, preset_basic_meta_t_size);

            for (int i = 0; i < numberOfInputs; i++)
            {
                // Each input lands at basicSize + i * inputSize, the same offset fromBytes reads
                // it from.
                Array.Copy(SerializeHelper.SerializeMessage(inputMetas[i]), 0, (Array)bytes, preset_basic_meta_t_size + i * input_meta_t_size, input_meta_t_size);
            }

            for (int i = 0; i < numberOfOutputs; i++)
            {
                // Outputs follow all inputs, mirroring the read offsets in fromBytes.
                Array.Copy(SerializeHelper.SerializeMessage(outputMetas[i]), 0, (Array)bytes, preset_basic_meta_t_size + numberOfInputs * input_meta_t_size + i * output_meta_t_size, output_meta_t_size);
            }

            return bytes;
        }

        /// <summary>
        /// Fills the binary-side structs from the preset model so they can be written with toBytes.
        /// The wrapper's own channel counts decide how many channels are taken. The preset must
        /// have at least that many Inputs and Outputs, or indexing throws.
        /// </summary>
        public void fromPreset(MultiPreset preset)
        {
            // The date is formatted with the de-DE culture, and load parses it with the same
            // culture. Both sides must change together, or saved dates stop parsing. PadRight only
            // lengthens a string: text already 20 characters or longer is passed on as it is.
            basicMeta.changeDate = preset.ModificationDate.ToString(CultureInfo.CreateSpecificCulture("de-DE")).PadRight(20);
            // The note is padded with spaces to at least 40 characters. load strips that padding
            // again with TrimEnd.
            basicMeta.note = preset.Note.PadRight(40);
      
            inputMetas = new input_meta_t[this.numberOfInputs];
            // The loop runs from 1 to numberOfInputs and indexes with i-1, so slot 0 of the array
            // is the first input.
            for (int i = 1; i <= this.numberOfInputs; i++)
            {
                input_meta_t input_meta = new input_meta_t();

                // The name is padded to at least 20 characters. Trailing spaces are removed on
                // load, so names that end in spaces do not survive a round trip.
                input_meta.name = preset.Inputs[i-1].Name.PadRight(20);
                input_meta.equalizer.iirBypassed = preset.Inputs[i-1].Equalizer.IIRBypassed;
                input_meta.equalizer.firBypassed = preset.Inputs[i-1].Equalizer.FIRBypassed;
                
                // The slot array is always sized from the data sheet, not from the model's list.
                // Slots the model does not fill stay zeroed (activated false, gain 0, frequency
                // 0), and load skips exactly such slots. If the model list has more filters than
                // NumberOfIIRFilters, the indexing below throws IndexOutOfRangeException.
                input_meta.equalizer.iirFilters = new filter_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                for (int j = 0; j < preset.Inputs[i-1].Equalizer.IIRFilters.Count; j++)
                {
                    Filter filter = preset.Inputs[i-1].Equalizer.IIRFilters[j];
                    input_meta.equalizer.iirFilters[j].activated = filter.Activated;
                    input_meta.equalizer.iirFilters[j].f_c = filter.Frequency;
                    input_meta.equalizer.iirFilters[j].g = filter.Gain;
                    input_meta.equalizer.iirFilters[j].q = filter.QualityFactor;
                    input_meta.equalizer.iirFilters[j].isProtected = filter.IsProtected;

                    // Only the listed model types set kind. Any other filter type leaves kind at
                    // its default enum value.
                    if (filter is PeakFilter) { input_meta.equalizer.iirFilters[j].kind = kind_t.Peak;  }
                    else if (filter is CrossoverLowpass) 
                    {
                        CrossoverLowpass cros = filter as CrossoverLowpass;
                        // A 12 dB slope has a single kind regardless of characteristic. The
                        // steeper slopes combine slope and characteristic into one kind value. A
                        // characteristic not listed leaves kind at its default value.
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_12dB; break;
                            case SlopeEnum._24dbPerOctave : {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth : input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel : input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley : input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff : input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }                       
                    }
                    else if (filter is CrossoverHighpass)
                    {
                        CrossoverHighpass cros = filter as CrossoverHighpass;
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is NotchFilter) { input_meta.equalizer.iirFilters[j].kind = kind_t.Notch; }
                    else if (filter is Bandpass) { input_meta.equalizer.iirFilters[j].kind = kind_t.Bandpass; }
                    else if (filter is LowShelf) { input_meta.equalizer.iirFilters[j].kind = kind_t.LowShelf; }
                    else if (filter is HighShelf) { input_meta.equalizer.iirFilters[j].kind = kind_t.HighShelf; }
                    else if (filter is Allpass) { input_meta.equalizer.iirFilters[j].kind = kind_t.Allpass; }
                 }

                // The FIR slot array is also sized from the data sheet. Unused slots stay zeroed,
                // so load skips them, and a model list longer than NumberOfFIRFilters makes the
                // indexing throw.
                input_meta.equalizer.firFilters = new filter_t[preset.Parent.DataSheet.NumberOfFIRFilters];
                for (int j = 0; j < preset.Inputs[i-1].Equalizer.FIRFilters.Count; j++)
                {
                    Filter filter = preset.Inputs[i-1].Equalizer.FIRFilters[j];
                    input_meta.equalizer.firFilters[j].activated = filter.Activated;
                    input_meta.equalizer.firFilters[j].f_c = filter.Frequency;
                    input_meta.equalizer.firFilters[j].g = filter.Gain;
                    input_meta.equalizer.firFilters[j].q = filter.QualityFactor;
                    input_meta.equalizer.firFilters[j].isProtected = filter.IsProtected;


                    if (filter is PeakFilter) { input_meta.equalizer.firFilters[j].kind = kind_t.Peak; }
                    else if (filter is Lowpass) { input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_12dB; }
                    else if (filter is CrossoverLowpass)
                    {
                        CrossoverLowpass cros = filter as CrossoverLowpass;
                        // Only 12, 24, 36 and 48 dB slopes are handled here. A CrossoverLowpass with
                        // any other slope leaves kind at its default value.
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is Highpass) { input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_12dB; }
                    else if (filter is CrossoverHighpass)
                    {
                        CrossoverHighpass cros = filter as CrossoverHighpass;
                        // Only 12, 24, 36 and 48 dB slopes are handled here. A CrossoverHighpass with
                        // any other slope leaves kind at its default value.
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: input_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is NotchFilter) { input_meta.equalizer.firFilters[j].kind = kind_t.Notch; }
                    else if (filter is Bandpass) { input_meta.equalizer.firFilters[j].kind = kind_t.Bandpass; }
                    else if (filter is LowShelf) { input_meta.equalizer.firFilters[j].kind = kind_t.LowShelf; }
                    else if (filter is HighShelf) { input_meta.equalizer.firFilters[j].kind = kind_t.HighShelf; }
                    else if (filter is BrickHighpass) { input_meta.equalizer.firFilters[j].kind = kind_t.BrickHighpass; }
                    else if (filter is BrickLowpass) { input_meta.equalizer.firFilters[j].kind = kind_t.BrickLowpass; }
                }
                // These equalizer-wide flags are copied after the per-filter loops. The order does
                // not matter, because they are independent fields of the same struct.
                input_meta.equalizer.areCoefficientsProtected = preset.Inputs[i-1].Equalizer.AreCoefficientsProtected;
                input_meta.equalizer.firType = preset.Inputs[i-1].Equalizer.FirType;
                input_meta.equalizer.isWindowActivated = preset.Inputs[i-1].Equalizer.IsWindowActivated;
                // input_meta is a struct local to this pass. The assignment stores the finished
                // value, so it has to come after every field above is set.
                this.inputMetas[i-1] = input_meta;
            }

            this.outputMetas = new output_meta_t[numberOfOutputs];
            // Same mapping as for inputs, with the limiter protection flag added per output.
            for (int i = 1; i <= this.numberOfOutputs; i++)
            {
                output_meta_t output_meta = new output_meta_t();

                // Padded to at least 20 characters. load trims the trailing spaces again.
                output_meta.name = preset.Outputs[i-1].Name.PadRight(20);
                output_meta.equalizer.iirBypassed = preset.Outputs[i-1].Equalizer.IIRBypassed;
                output_meta.equalizer.firBypassed = preset.Outputs[i-1].Equalizer.FIRBypassed;

                // Sized from the data sheet. Unfilled slots stay zeroed and are skipped by load.
                output_meta.equalizer.iirFilters = new filter_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                for (int j = 0; j < preset.Outputs[i-1].Equalizer.IIRFilters.Count; j++)
                {
                    Filter filter = preset.Outputs[i-1].Equalizer.IIRFilters[j];
                    output_meta.equalizer.iirFilters[j].activated = filter.Activated;
                    output_meta.equalizer.iirFilters[j].f_c = filter.Frequency;
                    output_meta.equalizer.iirFilters[j].g = filter.Gain;
                    output_meta.equalizer.iirFilters[j].q = filter.QualityFactor;
                    output_meta.equalizer.iirFilters[j].isProtected = filter.IsProtected;

                    if (filter is PeakFilter) { output_meta.equalizer.iirFilters[j].kind = kind_t.Peak; }
                    else if (filter is CrossoverLowpass)
                    {
                        CrossoverLowpass cros = filter as CrossoverLowpass;
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Lowpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is CrossoverHighpass)
                    {
                        CrossoverHighpass cros = filter as CrossoverHighpass;
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.iirFilters[j].kind = kind_t.Highpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is NotchFilter) { output_meta.equalizer.iirFilters[j].kind = kind_t.Notch; }
                    else if (filter is Bandpass) { output_meta.equalizer.iirFilters[j].kind = kind_t.Bandpass; }
                    else if (filter is LowShelf) { output_meta.equalizer.iirFilters[j].kind = kind_t.LowShelf; }
                    else if (filter is HighShelf) { output_meta.equalizer.iirFilters[j].kind = kind_t.HighShelf; }
                    else if (filter is Allpass) { output_meta.equalizer.iirFilters[j].kind = kind_t.Allpass; }
                }

                // Sized from the data sheet. Unfilled slots stay zeroed and are skipped by load.
                output_meta.equalizer.firFilters = new filter_t[preset.Parent.DataSheet.NumberOfFIRFilters];
                for (int j = 0; j < preset.Outputs[i-1].Equalizer.FIRFilters.Count; j++)
                {
                    Filter filter = preset.Outputs[i-1].Equalizer.FIRFilters[j];
                    output_meta.equalizer.firFilters[j].activated = filter.Activated;
                    output_meta.equalizer.firFilters[j].f_c = filter.Frequency;
                    output_meta.equalizer.firFilters[j].g = filter.Gain;
                    output_meta.equalizer.firFilters[j].q = filter.QualityFactor;
                    output_meta.equalizer.firFilters[j].isProtected = filter.IsProtected;

                    // Unlike the input FIR mapping, this chain has no branch for plain Lowpass,
                    // Highpass or Allpass, so such filters keep the default kind.
                    if (filter is PeakFilter) { output_meta.equalizer.firFilters[j].kind = kind_t.Peak; }
                    else if (filter is CrossoverLowpass)
                    {
                        CrossoverLowpass cros = filter as CrossoverLowpass;
                        // Here a 12 dB crossover slope is written for the FIR list as well.
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Lowpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is CrossoverHighpass)
                    {
                        CrossoverHighpass cros = filter as CrossoverHighpass;
                        switch (cros.Slope)
                        {
                            case SlopeEnum._12dbPerOctave: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_12dB; break;
                            case SlopeEnum._24dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_24dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._36dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_36dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                            case SlopeEnum._48dbPerOctave:
                                {
                                    switch (cros.Characteristic)
                                    {
                                        case CharacteristicEnum.Butterworth: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Butterworth; break;
                                        case CharacteristicEnum.Bessel: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Bessel; break;
                                        case CharacteristicEnum.LinkwitzRiley: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Linkwitz; break;
                                        case CharacteristicEnum.Tschebyscheff: output_meta.equalizer.firFilters[j].kind = kind_t.Highpass_48dB_Tschebyscheff; break;
                                    }
                                    break;
                                }
                        }
                    }
                    else if (filter is NotchFilter) { output_meta.equalizer.firFilters[j].kind = kind_t.Notch; }
                    else if (filter is Bandpass) { output_meta.equalizer.firFilters[j].kind = kind_t.Bandpass; }
                    else if (filter is LowShelf) { output_meta.equalizer.firFilters[j].kind = kind_t.LowShelf; }
                    else if (filter is HighShelf) { output_meta.equalizer.firFilters[j].kind = kind_t.HighShelf; }
                    else if (filter is BrickHighpass) { output_meta.equalizer.firFilters[j].kind = kind_t.BrickHighpass; }
                    else if (filter is BrickLowpass) { output_meta.equalizer.firFilters[j].kind = kind_t.BrickLowpass; }
                }
                output_meta.equalizer.areCoefficientsProtected = preset.Outputs[i-1].Equalizer.AreCoefficientsProtected;
                output_meta.equalizer.firType = preset.Outputs[i-1].Equalizer.FirType;
                output_meta.equalizer.isWindowActivated = preset.Outputs[i - 1].Equalizer.IsWindowActivated;

                // Only outputs carry limiter protection. Input records have no such field.
                output_meta.limiter_is_protected = preset.Outputs[i-1].Limiter.IsProtected;

                // The whole struct is stored once all of its fields are filled.
                this.outputMetas[i-1] = output_meta;
            }
        }

        /// <summary>
        /// Writes the binary-side data back into the preset model. The filter lists are rebuilt
        /// from scratch, not merged. It iterates over the preset's parent channel counts and data
        /// sheet filter counts. These must not exceed the lengths of inputMetas, outputMetas and
        /// their filter arrays, or indexing throws.
        /// </summary>
        public void load(MultiPreset preset)
        {

            // A date that cannot be parsed does not stop the load. ModificationDate keeps its
            // previous value, an error message is queued, and the remaining fields are still
            // applied.
            try
            {
                // Parsed with the same de-DE culture that fromPreset used to format it.
                preset.ModificationDate = DateTime.Parse(this.basicMeta.changeDate, CultureInfo.CreateSpecificCulture("de-DE"));
            }
            catch (Exception)
            {
                Message message = new Message(Message.MessageType.error, new object[] { Resources.ChangeDateCouldNotBeParsed }, new object[0]);
                message.Status = Message.MessageStatus.error;
                // Messages is changed on the UI thread through the dispatcher. Invoke blocks until
                // that has run.
                Application.Current.Dispatcher.Invoke(() => preset.Parent.Messages.Add(message));
            }
            // TrimEnd removes the space padding added by fromPreset. It also removes any trailing
            // spaces the user typed.
            preset.Note = this.basicMeta.note.TrimEnd();
            for (int i = 1; i <= preset.Parent.NumberOfInputs; i++)
            {
                preset.Inputs[i-1].Name = this.inputMetas[i-1].name.TrimEnd();
                preset.Inputs[i-1].Equalizer.IIRBypassed = this.inputMetas[i-1].equalizer.iirBypassed;
                preset.Inputs[i-1].Equalizer.FIRBypassed = this.inputMetas[i-1].equalizer.firBypassed;

                // The clear is marshalled to the UI thread. Dispatcher.Invoke is synchronous, so
                // the lambda reads i before the loop moves on, and the list is empty before
                // filters are added below.
                Application.Current.Dispatcher.Invoke(() => preset.Inputs[i-1].Equalizer.IIRFilters.Clear());
                // Numbering is reset after the clear and before any filter is added, so the
                // filters added below are numbered afresh.
                preset.Inputs[i-1].Equalizer.ResetIIRNumbers();
                for (int j = 0; j < preset.Parent.DataSheet.NumberOfIIRFilters; j++)
                {
                    // A slot counts as used if it is activated or has a nonzero gain or frequency.
                    // Zeroed slots, as left by fromPreset for unused entries, produce no filter. A
                    // slot that is inactive with gain 0 and frequency 0 is dropped even if its
                    // kind or q are set.
                    if (this.inputMetas[i-1].equalizer.iirFilters[j].activated || this.inputMetas[i-1].equalizer.iirFilters[j].g != 0 || this.inputMetas[i-1].equalizer.iirFilters[j].f_c != 0)
                    {
                        Filter filter;
                        // Every 12 dB kind becomes a crossover with a 12 dB slope and no
                        // characteristic set. The other crossover kinds set both slope and
                        // characteristic.
                        switch (this.inputMetas[i-1].equalizer.iirFilters[j].kind)
                        {
                            case kind_t.Lowpass_12dB: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Lowpass_24dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_24dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_24dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_24dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_36dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_36dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_36dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); ((filter as CrossoverLowpass)).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_36dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_48dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_48dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_48dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_48dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_12dB: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Highpass_24dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_24dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_24dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_24dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_36dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_36dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_36dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_36dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_48dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_48dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_48dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_48dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Peak: { filter = new PeakFilter(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.LowShelf: { filter = new LowShelf(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.HighShelf: { filter = new HighShelf(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.Notch: { filter = new NotchFilter(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.Allpass: { filter = new Allpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            // The default case covers Bandpass and any kind not listed above, so
                            // unknown IIR kinds load as a Bandpass.
                            default: { filter = new Bandpass(Filter.KindEnum.IIRFilter, preset.Inputs[i-1].Equalizer); break; }
                        }
                        // The common fields are set after the concrete type and slope are chosen,
                        // the same way for every kind.
                        filter.Activated = this.inputMetas[i-1].equalizer.iirFilters[j].activated;
                        filter.Frequency = this.inputMetas[i-1].equalizer.iirFilters[j].f_c;
                        filter.Gain = this.inputMetas[i-1].equalizer.iirFilters[j].g;
                        filter.QualityFactor = this.inputMetas[i-1].equalizer.iirFilters[j].q;
                        filter.IsProtected = this.inputMetas[i-1].equalizer.iirFilters[j].isProtected;
                        preset.Inputs[i-1].Equalizer.IIRFilters.Add(filter);
                    }                   
                }
                // The FIR list is cleared through the dispatcher, synchronously, like the IIR
                // list. No number reset is done for FIR filters.
                Application.Current.Dispatcher.Invoke(() => preset.Inputs[i-1].Equalizer.FIRFilters.Clear());
                for (int j = 0; j < preset.Parent.DataSheet.NumberOfFIRFilters; j++)
                {
                    // The same used-slot test as for IIR: any of activated, nonzero gain or
                    // nonzero frequency.
                    if (this.inputMetas[i-1].equalizer.firFilters[j].activated || this.inputMetas[i-1].equalizer.firFilters[j].g != 0 || this.inputMetas[i-1].equalizer.firFilters[j].f_c != 0)
                    {
                        Filter filter;
                        switch (this.inputMetas[i-1].equalizer.firFilters[j].kind)
                        {
                            case kind_t.Lowpass_12dB: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Lowpass_24dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_24dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_24dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_24dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_36dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_36dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_36dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; ((filter as CrossoverLowpass)).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_36dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_48dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_48dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_48dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_48dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_12dB: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Highpass_24dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_24dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_24dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_24dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_36dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_36dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_36dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_36dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_48dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_48dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_48dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_48dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Peak: { filter = new PeakFilter(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.LowShelf: { filter = new LowShelf(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.HighShelf: { filter = new HighShelf(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.Notch: { filter = new NotchFilter(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.Bandpass: { filter = new Bandpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            case kind_t.BrickLowpass: { filter = new BrickLowpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                            // The default case covers BrickHighpass and any kind not listed above,
                            // so unknown FIR kinds, including Allpass, load as a BrickHighpass.
                            default: { filter = new BrickHighpass(Filter.KindEnum.FIRFilter, preset.Inputs[i-1].Equalizer); break; }
                        }
                        filter.Activated = this.inputMetas[i-1].equalizer.firFilters[j].activated;
                        filter.Frequency = this.inputMetas[i-1].equalizer.firFilters[j].f_c;
                        filter.Gain = this.inputMetas[i-1].equalizer.firFilters[j].g;
                        filter.QualityFactor = this.inputMetas[i-1].equalizer.firFilters[j].q;
                        filter.IsProtected = this.inputMetas[i-1].equalizer.firFilters[j].isProtected;
                        preset.Inputs[i-1].Equalizer.FIRFilters.Add(filter);
                    }
                }
                // The equalizer-wide settings are applied after both filter lists are rebuilt.
                preset.Inputs[i-1].Equalizer.AreCoefficientsProtected = this.inputMetas[i-1].equalizer.areCoefficientsProtected;
                preset.Inputs[i-1].Equalizer.FirType = this.inputMetas[i-1].equalizer.firType;
                preset.Inputs[i-1].Equalizer.IsWindowActivated = this.inputMetas[i-1].equalizer.isWindowActivated;
            }

            // Outputs go through the same steps as inputs, plus the limiter protection flag.
            for (int i = 1; i <= preset.Parent.NumberOfOutputs; i++)
            {
                preset.Outputs[i-1].Name = this.outputMetas[i-1].name.TrimEnd();
                preset.Outputs[i-1].Equalizer.IIRBypassed = this.outputMetas[i-1].equalizer.iirBypassed;
                preset.Outputs[i-1].Equalizer.FIRBypassed = this.outputMetas[i-1].equalizer.firBypassed;

                // Cleared synchronously on the UI thread, and numbering is reset before the adds.
                Application.Current.Dispatcher.Invoke(() => preset.Outputs[i-1].Equalizer.IIRFilters.Clear());
                preset.Outputs[i-1].Equalizer.ResetIIRNumbers();
                for (int j = 0; j < preset.Parent.DataSheet.NumberOfIIRFilters; j++)
                {
                    // Zeroed slots are skipped, matching the zero fill left by fromPreset.
                    if (this.outputMetas[i-1].equalizer.iirFilters[j].activated || this.outputMetas[i-1].equalizer.iirFilters[j].g != 0 || this.outputMetas[i-1].equalizer.iirFilters[j].f_c != 0)
                    {
                        Filter filter;
                        switch (this.outputMetas[i-1].equalizer.iirFilters[j].kind)
                        {
                            case kind_t.Lowpass_12dB: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Lowpass_24dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_24dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_24dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_24dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_36dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_36dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_36dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; ((filter as CrossoverLowpass)).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_36dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_48dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_48dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_48dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_48dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_12dB: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Highpass_24dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_24dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_24dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_24dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_36dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_36dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_36dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_36dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_48dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_48dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_48dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_48dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Peak: { filter = new PeakFilter(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.LowShelf: { filter = new LowShelf(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.HighShelf: { filter = new HighShelf(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.Notch: { filter = new NotchFilter(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.Allpass: { filter = new Allpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            // The default case covers Bandpass and unknown IIR kinds.
                            default: { filter = new Bandpass(Filter.KindEnum.IIRFilter, preset.Outputs[i-1].Equalizer); break; }
                        }
                        filter.Activated = this.outputMetas[i-1].equalizer.iirFilters[j].activated;
                        filter.Frequency = this.outputMetas[i-1].equalizer.iirFilters[j].f_c;
                        filter.Gain = this.outputMetas[i-1].equalizer.iirFilters[j].g;
                        filter.QualityFactor = this.outputMetas[i-1].equalizer.iirFilters[j].q;
                        filter.IsProtected = this.outputMetas[i-1].equalizer.iirFilters[j].isProtected;
                        preset.Outputs[i-1].Equalizer.IIRFilters.Add(filter);
                    }
                }
                // FIR is cleared synchronously on the UI thread. There is no number reset here.
                Application.Current.Dispatcher.Invoke(() => preset.Outputs[i-1].Equalizer.FIRFilters.Clear());
                for (int j = 0; j < preset.Parent.DataSheet.NumberOfFIRFilters; j++)
                {
                    // The same used-slot test as for the other lists.
                    if (this.outputMetas[i-1].equalizer.firFilters[j].activated || this.outputMetas[i-1].equalizer.firFilters[j].g != 0 || this.outputMetas[i-1].equalizer.firFilters[j].f_c != 0)
                    {
                        Filter filter;
                        switch (this.outputMetas[i-1].equalizer.firFilters[j].kind)
                        {
                            case kind_t.Lowpass_12dB: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Lowpass_24dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_24dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_24dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_24dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_36dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_36dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_36dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_36dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Lowpass_48dB_Butterworth: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Lowpass_48dB_Bessel: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Lowpass_48dB_Linkwitz: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Lowpass_48dB_Tschebyscheff: { filter = new CrossoverLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverLowpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverLowpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_12dB: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._12dbPerOctave; break; }
                            case kind_t.Highpass_24dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_24dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_24dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_24dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._24dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_36dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_36dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_36dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_36dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._36dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Highpass_48dB_Butterworth: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Butterworth; break; }
                            case kind_t.Highpass_48dB_Bessel: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Bessel; break; }
                            case kind_t.Highpass_48dB_Linkwitz: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.LinkwitzRiley; break; }
                            case kind_t.Highpass_48dB_Tschebyscheff: { filter = new CrossoverHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); (filter as CrossoverHighpass).Slope = SlopeEnum._48dbPerOctave; (filter as CrossoverHighpass).Characteristic = CharacteristicEnum.Tschebyscheff; break; }
                            case kind_t.Peak: { filter = new PeakFilter(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.LowShelf: { filter = new LowShelf(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.HighShelf: { filter = new HighShelf(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.Notch: { filter = new NotchFilter(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.Bandpass: { filter = new Bandpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            case kind_t.BrickLowpass: { filter = new BrickLowpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                            // The default case covers BrickHighpass and unknown FIR kinds.
                            default: { filter = new BrickHighpass(Filter.KindEnum.FIRFilter, preset.Outputs[i-1].Equalizer); break; }
                        }
                        filter.Activated = this.outputMetas[i-1].equalizer.firFilters[j].activated;
                        filter.Frequency = this.outputMetas[i-1].equalizer.firFilters[j].f_c;
                        filter.Gain = this.outputMetas[i-1].equalizer.firFilters[j].g;
                        filter.QualityFactor = this.outputMetas[i-1].equalizer.firFilters[j].q;
                        filter.IsProtected = this.outputMetas[i - 1].equalizer.firFilters[j].isProtected;
                        preset.Outputs[i-1].Equalizer.FIRFilters.Add(filter);
                    }
                }
                preset.Outputs[i-1].Equalizer.AreCoefficientsProtected = this.outputMetas[i-1].equalizer.areCoefficientsProtected;
                preset.Outputs[i-1].Equalizer.FirType = this.outputMetas[i-1].equalizer.firType;
                preset.Outputs[i-1].Equalizer.IsWindowActivated = this.outputMetas[i-1].equalizer.isWindowActivated;
                // The limiter flag exists only on outputs.
                preset.Outputs[i-1].Limiter.IsProtected = this.outputMetas[i - 1].limiter_is_protected;
            }
        }

        /// <summary>
        /// The byte count of the flat block that fromBytes expects and toBytes produces. For
        /// example, 100 + 4*50 + 4*80 = 620 with four inputs and four outputs.
        /// </summary>
        public int size()
        {
            int preset_basic_meta_t_size = Marshal.SizeOf(typeof(preset_basic_meta_t));
            int input_meta_t_size = Marshal.SizeOf(typeof(input_meta_t));
            int output_meta_t_size = Marshal.SizeOf(typeof(output_meta_t));
            return preset_basic_meta_t_size + numberOfInputs * input_meta_t_size + numberOfOutputs * output_meta_t_size;
        }

        /// <summary>
        /// Copies the first Marshal.SizeOf(T) bytes of data into unmanaged memory and marshals them
        /// into a new T. data must hold at least that many bytes, or Marshal.Copy throws. Any bytes
        /// past that size are ignored.
        /// </summary>
        public static T DeserializeMsg<T>(byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(data, 0, buffer, size);
            // PtrToStructure builds a fresh struct from the unmanaged copy, so the caller may
            // reuse or overwrite data once this method returns.
            T msgStruct = (T)Marshal.PtrToStructure(buffer, typeof(T));
            // The unmanaged buffer exists only for this call and is released here before the
            // struct is returned.
            Marshal.FreeHGlobal(buffer);
            return msgStruct;
        }
        #endregion Methods
    }


}
