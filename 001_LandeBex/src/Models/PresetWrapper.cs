using System;
using System.Runtime.InteropServices;

using LandeBex.Misc;
using static LandeBex.Misc.SerializableStructs;


namespace LandeBex.Models
{
    /// <summary>
    /// Holds one preset in the device layout: the basic header, the input-to-output routing matrix,
    /// then one input_t per input and one output_t per output, in that order.
    /// </summary>
    public class PresetWrapper
    {
        preset_basic_t basic;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U1)]
        bool[] routingMatrix;
        input_t[] inputs;
        output_t[] outputs;
        int numberOfInputs;
        int numberOfOutputs;

        public input_t[] Inputs
        {
            get { return inputs; }
            set { inputs = value; }
        }

        public output_t[] Outputs
        {
            get { return outputs; }
            set { outputs = value; }
        }

        /// <summary>
        /// The two counts fix the routing matrix size and how many input and output blocks the byte
        /// layout holds. They must match the device the bytes come from or go to.
        /// </summary>
        public PresetWrapper(int numberOfInputs, int numberOfOutputs)
        {
            this.numberOfInputs = numberOfInputs;
            this.numberOfOutputs = numberOfOutputs;
        }

        /// <summary>
        /// Expects bytes laid out as the basic header, then the routing matrix at one byte per
        /// link, then the input blocks, then the output blocks.
        /// </summary>
        public void fromBytes(byte[] bytes)
        {
            // Marshal.SizeOf gives the unmanaged struct size, so offsets follow the marshalled
            // layout rather than the managed one.
            int copySize = Marshal.SizeOf(typeof(preset_basic_t));
            byte[] preset_basic_t_bytes = new byte[copySize];
            Array.Copy(bytes, preset_basic_t_bytes, copySize);
            basic = DeserializeMsg<preset_basic_t>(preset_basic_t_bytes);
            int sizeOfBool = 1;
            int routingMatrixSize = numberOfInputs * numberOfOutputs * sizeOfBool;

            // get the routing matrix, the values are boolean
            routingMatrix = new bool[numberOfInputs * numberOfOutputs];
            // The matrix is input-major: the byte for input i and output j sits at i *
            // numberOfOutputs + j after the header. Any nonzero byte reads as a link.
            for (int i = 0; i < numberOfInputs * numberOfOutputs; ++i)
                routingMatrix[i] = System.Convert.ToBoolean(bytes[copySize + i * sizeOfBool]);

            // get inputs
            int sizeOfInputStruct = Marshal.SizeOf(typeof(input_t));
            inputs = new input_t[numberOfInputs];
            // One buffer is reused for every input. DeserializeMsg copies it into fresh unmanaged
            // memory before building the struct, so earlier results are not disturbed.
            byte[] inputByte = new byte[sizeOfInputStruct];
            for (int i = 0; i < numberOfInputs; i++)
            {
                Array.Copy(bytes, copySize + routingMatrixSize + i * sizeOfInputStruct, inputByte, 0, sizeOfInputStruct);
                inputs[i] = DeserializeMsg<input_t>(inputByte);
            }

            // get outputs
            int sizeOfOutputStruct = Marshal.SizeOf(typeof(output_t));
            outputs = new output_t[numberOfOutputs];
            byte[] outputsByte = new byte[sizeOfOutputStruct];
            for (int i = 0; i < numberOfOutputs; i++)
            {
                // Output blocks start after the header, the matrix and every input block.
                Array.Copy(bytes, copySize + routingMatrixSize + numberOfInputs * sizeOfInputStruct + i * sizeOfOutputStruct, outputsByte, 0, sizeOfOutputStruct);
                outputs[i] = DeserializeMsg<output_t>(outputsByte);
            }
        }

        /// <summary>
        /// Writes the same layout fromBytes reads, so the result is exactly size() bytes long.
        /// </summary>
        public byte[] toBytes()
        {
            int sizeOfBasicStruct = Marshal.SizeOf(typeof(preset_basic_t));
            int sizeOfInputStruct = Marshal.SizeOf(typeof(input_t));
            int sizeOfOutputStruct = Marshal.SizeOf(typeof(output_t));
            int routingMatrixSize = numberOfInputs * numberOfOutputs;
            int overallBytesCount = sizeOfBasicStruct
                + routingMatrixSize
                + numberOfInputs * sizeOfInputStruct
                + numberOfOutputs * sizeOfOutputStruct;
            byte[] bytes = new byte[overallBytesCount];

            //basic struct
            Array.Copy(SerializeHelper.SerializeMessage<preset_basic_t>(basic), bytes, sizeOfBasicStruct);

            //routing matrix
            Array.Copy(Array.ConvertAll(routingMatrix, b => b ? (byte)1 : (byte)0), 0, bytes, sizeOfBasicStruct, routingMatrixSize);

            //inputs
            for (int i = 0; i < numberOfInputs; ++i)
                Array.Copy(SerializeHelper.SerializeMessage<input_t>(inputs[i]), 0, bytes, sizeOfBasicStruct + routingMatrixSize + i * sizeOfInputStruct, sizeOfInputStruct);

            //outputs
            for (int i = 0; i < numberOfOutputs; ++i)
                Array.Copy(SerializeHelper.SerializeMessage<output_t>(outputs[i]), 0, bytes, sizeOfBasicStruct + routingMatrixSize + numberOfInputs * sizeOfInputStruct + i * sizeOfOutputStruct, sizeOfOutputStruct);

            return bytes;
        }

        /// <summary>
        /// Converts the editor model into device structs. IIR coefficients are normalised by A_0,
        /// and the feedback terms are negated.
        /// </summary>
        public void fromPreset(MultiPreset preset)
        {
            // Padding to 40 characters fills the fixed-width name field. load trims trailing
            // spaces, so a name's own trailing spaces do not survive a round trip.
            basic.name = preset.Name.PadRight(40);
            // Same input-major order as fromBytes. With 4 outputs, input 1 and output 2 land at
            // index 6.
            routingMatrix = new bool[preset.Parent.NumberOfInputs * preset.Parent.NumberOfOutputs];
            for (int i = 0; i < preset.Parent.NumberOfInputs; ++i)
                for (int j = 0; j < preset.Parent.NumberOfOutputs; ++j)
                    routingMatrix[i * preset.Parent.NumberOfOutputs + j] = preset.InputOutputLinks[i][j].Val;

            inputs = new input_t[preset.Parent.NumberOfInputs];
            for (int i = 1; i <= preset.Parent.NumberOfInputs; ++i)
            {
                // Every slot the data sheet defines is allocated. Slots not written by an active
                // filter are filled with pass-through stages below.
                inputs[i - 1].equalizer.biquads = new biquad_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                // This counts device biquad slots, not editor filters. A crossover takes one slot
                // per sub-filter.
                int maxWriteFilters = preset.Inputs[i - 1].Equalizer.numberOfUsedIIRFilters();
                int usedFilters = 0;
                // When the equalizer is bypassed, no filter is written, and the padding loop turns
                // every slot into pass-through.
                if (preset.Inputs[i - 1].Equalizer.IIRBypassed)
                    maxWriteFilters = 0;

                // j walks device slots and usedFilters walks editor filters. The loop advances
                // usedFilters by one filter and j by the slots that filter used.
                for (int j = 0; j < maxWriteFilters; ++usedFilters)
                {
                    Filter filter = preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters];
                    if (filter is Crossover)
                    {
                        if (!filter.Activated)
                        {
                            for (int k = 0; k < (filter as Crossover).Filters.Count; ++k)
                            {
                                inputs[i - 1].equalizer.biquads[j + k].a1 = 0;
                                inputs[i - 1].equalizer.biquads[j + k].a2 = 0;
                                // A pass-through stage has b0 = 1 and every other coefficient 0,
                                // so the signal passes unchanged.
                                byte[] resByte = FixedPoint.to824(1d);
                                // The four bytes from to824 are joined with the first as most
                                // significant, then swapped by ReverseBytes to give the stored
                                // byte order.
                                uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].b0 = resInt;
                                inputs[i - 1].equalizer.biquads[j + k].b1 = 0;
                                inputs[i - 1].equalizer.biquads[j + k].b2 = 0;
                            }
                        }
                        else
                        {
                            for (int k = 0; k < (filter as Crossover).Filters.Count; ++k)
                            {
                                // Each crossover sub-filter is normalised by its own A_0.
                                double mult = (filter as Crossover).Filters[k].Biquad.A_0;
                                byte[] resByte = FixedPoint.to824(-(filter as Crossover).Filters[k].Biquad.A_1 / mult);
                                uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].a1 = resInt;
                                resByte = FixedPoint.to824(-(filter as Crossover).Filters[k].Biquad.A_2 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].a2 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_0 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].b0 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_1 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].b1 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_2 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                inputs[i - 1].equalizer.biquads[j + k].b2 = resInt;
                            }
                        }

                        j += (filter as Crossover).Filters.Count;
                    }
                    else
                    {
                        if (!filter.Activated)
                        {
                            inputs[i - 1].equalizer.biquads[j].a1 = 0;
                            inputs[i - 1].equalizer.biquads[j].a2 = 0;
                            byte[] resByte = FixedPoint.to824(1d);
                            uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].b0 = resInt;
                            inputs[i - 1].equalizer.biquads[j].b1 = 0;
                            inputs[i - 1].equalizer.biquads[j].b2 = 0;
                        }
                        else
                        {
                            // A_0 of zero would make every coefficient here infinite or NaN before
                            // the fixed-point conversion.
                            double mult = preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_0;
                            byte[] resByte = FixedPoint.to824(-preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_1 / mult);
                            uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].a1 = resInt;
                            resByte = FixedPoint.to824(-preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_2 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].a2 = resInt;
                            resByte = FixedPoint.to824(preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_0 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].b0 = resInt;
                            resByte = FixedPoint.to824(preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_1 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].b1 = resInt;
                            resByte = FixedPoint.to824(preset.Inputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_2 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            inputs[i - 1].equalizer.biquads[j].b2 = resInt;
                        }
                        ++j;
                    }
                }
                // Every slot from maxWriteFilters up to the data sheet count becomes pass-through,
                // so unused stages never keep stale coefficients.
                for (int j = maxWriteFilters; j < preset.Parent.DataSheet.NumberOfIIRFilters; ++j)
                {
                    inputs[i - 1].equalizer.biquads[j].a1 = 0;
                    inputs[i - 1].equalizer.biquads[j].a2 = 0;
                    byte[] resByte = FixedPoint.to824(1d);
                    uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                    resInt = SerializableStructs.ReverseBytes(resInt);
                    inputs[i - 1].equalizer.biquads[j].b0 = resInt;
                    inputs[i - 1].equalizer.biquads[j].b1 = 0;
                    inputs[i - 1].equalizer.biquads[j].b2 = 0;
                }

                inputs[i - 1].mute = preset.Inputs[i - 1].MuteActivated;
            }

            // The input loop sizes by preset.Parent.NumberOfInputs, but this one uses the
            // constructor's numberOfOutputs, so the two output counts must agree.
            outputs = new output_t[numberOfOutputs];
            for (int i = 1; i <= numberOfOutputs; ++i)
            {
                // The output name field is 20 characters wide.
                outputs[i - 1].name = preset.Outputs[i - 1].Name.PadRight(20);
                outputs[i - 1].equalizer.biquads = new biquad_t[preset.Parent.DataSheet.NumberOfIIRFilters];
                int maxWriteFilters = preset.Outputs[i - 1].Equalizer.numberOfUsedIIRFilters();
                int usedFilters = 0;
                if (preset.Outputs[i - 1].Equalizer.IIRBypassed)
                    maxWriteFilters = 0;

                for (int j = 0; j < maxWriteFilters; ++usedFilters)
                {
                    Filter filter = preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters];
                    if (filter is Crossover)
                    {
                        if (!filter.Activated)
                        {
                            for (int k = 0; k < (filter as Crossover).Filters.Count; ++k)
                            {
                                outputs[i - 1].equalizer.biquads[j + k].a1 = 0;
                                outputs[i - 1].equalizer.biquads[j + k].a2 = 0;
                                byte[] resByte = FixedPoint.to824(1d);
                                uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].b0 = resInt;
                                outputs[i - 1].equalizer.biquads[j + k].b1 = 0;
                                outputs[i - 1].equalizer.biquads[j + k].b2 = 0;
                            }

                            // A crossover always occupies as many slots as it has sub-filters,
                            // whether it is active or not.
                            j += (filter as Crossover).Filters.Count;
                        }
                        else
                        {
                            for (int k = 0; k < (filter as Crossover).Filters.Count; ++k)
                            {
                                double mult = (filter as Crossover).Filters[k].Biquad.A_0;
                                byte[] resByte = FixedPoint.to824(-(filter as Crossover).Filters[k].Biquad.A_1 / mult);
                                uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].a1 = resInt;
                                resByte = FixedPoint.to824(-(filter as Crossover).Filters[k].Biquad.A_2 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].a2 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_0 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].b0 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_1 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].b1 = resInt;
                                resByte = FixedPoint.to824((filter as Crossover).Filters[k].Biquad.B_2 / mult);
                                resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                                resInt = SerializableStructs.ReverseBytes(resInt);
                                outputs[i - 1].equalizer.biquads[j + k].b2 = resInt;
                            }

                            j += (filter as Crossover).Filters.Count;
                        }
                    }
                    else
                    {
                        if (!filter.Activated)
                        {
                            outputs[i - 1].equalizer.biquads[j].a1 = 0;
                            outputs[i - 1].equalizer.biquads[j].a2 = 0;
                            byte[] resByte = FixedPoint.to824(1d);
                            uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].b0 = resInt;
                            outputs[i - 1].equalizer.biquads[j].b1 = 0;
                            outputs[i - 1].equalizer.biquads[j].b2 = 0;
                        }
                        else
                        {
                            double mult = preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_0;
                            byte[] resByte = FixedPoint.to824(-preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_1 / mult);
                            uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].a1 = resInt;
                            resByte = FixedPoint.to824(-preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.A_2 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].a2 = resInt;
                            resByte = FixedPoint.to824(preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_0 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].b0 = resInt;
                            resByte = FixedPoint.to824(preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_1 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].b1 = resInt;
                            resByte = FixedPoint.to824(preset.Outputs[i - 1].Equalizer.IIRFilters[usedFilters].Biquad.B_2 / mult);
                            resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                            resInt = SerializableStructs.ReverseBytes(resInt);
                            outputs[i - 1].equalizer.biquads[j].b2 = resInt;
                        }

                        ++j;
                    }
                }
                for (int j = maxWriteFilters; j < preset.Parent.DataSheet.NumberOfIIRFilters; ++j)
                {
                    outputs[i - 1].equalizer.biquads[j].a1 = 0;
                    outputs[i - 1].equalizer.biquads[j].a2 = 0;
                    byte[] resByte = FixedPoint.to824(1d);
                    uint resInt = (uint)resByte[0] << 24 | (uint)resByte[1] << 16 | (uint)resByte[2] << 8 | (uint)resByte[3];
                    resInt = SerializableStructs.ReverseBytes(resInt);
                    outputs[i - 1].equalizer.biquads[j].b0 = resInt;
                    outputs[i - 1].equalizer.biquads[j].b1 = 0;
                    outputs[i - 1].equalizer.biquads[j].b2 = 0;
                }

                // Delay is stored in samples, not milliseconds. For example, 2.5 ms at 48000 Hz
                // gives 120 samples.
                byte[] resInt2 = FixedPoint.to824(Convert.ToInt32(preset.Outputs[i - 1].Delay * Convert.ToDouble(preset.Parent.SamplingRate) / 1000d));
                uint resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].delay = resInt3;
                outputs[i - 1].limiter.peak_activated = preset.Outputs[i - 1].Limiter.Peak_Activated;
                // Convert.ToUInt32 rounds to the nearest whole number and throws OverflowException
                // on a negative ratio.
                outputs[i - 1].limiter.peak_ratio = Convert.ToUInt32(preset.Outputs[i - 1].Limiter.Peak_Ratio);
                outputs[i - 1].limiter.peak_threshold = Convert.ToSingle(preset.Outputs[i - 1].Limiter.Peak_Threshold);
                outputs[i - 1].limiter.peak_soft_knee = preset.Outputs[i - 1].Limiter.Peak_SoftKnee;
                // Timing values arrive already converted in the limiter model and are only packed
                // into fixed point here.
                resInt2 = FixedPoint.to824(preset.Outputs[i - 1].Limiter.Peak_Hold_Converted);
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].limiter.peak_hold = resInt3;
                resInt2 = FixedPoint.to824(preset.Outputs[i - 1].Limiter.Peak_Release_Converted);
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].limiter.peak_decay = resInt3;
                outputs[i - 1].limiter.rms_activated = preset.Outputs[i - 1].Limiter.RMS_Activated;
                outputs[i - 1].limiter.rms_ratio = Convert.ToUInt32(preset.Outputs[i - 1].Limiter.RMS_Ratio);
                outputs[i - 1].limiter.rms_threshold = Convert.ToSingle(preset.Outputs[i - 1].Limiter.RMS_Threshold);
                outputs[i - 1].limiter.rms_soft_knee = preset.Outputs[i - 1].Limiter.RMS_SoftKnee;
                resInt2 = FixedPoint.to824(preset.Outputs[i - 1].Limiter.RMS_Attack_Converted);
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].limiter.rms_attack = resInt3;
                resInt2 = FixedPoint.to824(preset.Outputs[i - 1].Limiter.RMS_Hold_Converted);
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].limiter.rms_hold = resInt3;
                resInt2 = FixedPoint.to824(preset.Outputs[i - 1].Limiter.RMS_Release_Converted);
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].limiter.rms_decay = resInt3;
                outputs[i - 1].limiter.clip_activated = preset.Outputs[i - 1].Limiter.Clip_Activated;
                outputs[i - 1].limiter.clip_threshold = Convert.ToSingle(preset.Outputs[i - 1].Limiter.Clip_Threshold);
                outputs[i - 1].phaseReversed = preset.Outputs[i - 1].PhaseReversed;
                // The level is stored as a linear gain from dB. 0 dB gives 1.0, and -6 dB gives
                // about 0.501.
                resInt2 = FixedPoint.to824(Math.Pow(10d, preset.Outputs[i - 1].Level / 20d));
                resInt3 = (uint)resInt2[0] << 24 | (uint)resInt2[1] << 16 | (uint)resInt2[2] << 8 | (uint)resInt2[3];
                resInt3 = SerializableStructs.ReverseBytes(resInt3);
                outputs[i - 1].level = resInt3;
                outputs[i - 1].mute = preset.Outputs[i - 1].MuteActivated;
                outputs[i - 1].twoOhmMode = preset.Outputs[i - 1].TwoOhmMode;
            }
        }

        /// <summary>
        /// The total byte length for the counts given to the constructor, computed the same way as
        /// in toBytes.
        /// </summary>
        public int size()
        {
            int sizeOfBasicStruct = Marshal.SizeOf(typeof(preset_basic_t));
            int sizeOfInputStruct = Marshal.SizeOf(typeof(input_t));
            int sizeOfOutputStruct = Marshal.SizeOf(typeof(output_t));
            int routingMatrixSize = numberOfInputs * numberOfOutputs;
            return sizeOfBasicStruct
                + routingMatrixSize
                + numberOfInputs * sizeOfInputStruct
                + numberOfOutputs * sizeOfOutputStruct;
        }

        /// <summary>
        /// Swaps a stored word back and reads it as a 32-bit value with 24 fractional bits, so
        /// 0x01000000 after swapping reads as 1.0.
        /// </summary>
        private double UInt32ToDouble(UInt32 val)
        {
            val = SerializableStructs.ReverseBytes(val);
            return FixedPoint.fixedPointToDouble(val, 32, 24);
        }

        private int UInt32ToInt(UInt32 val)
        {
            val = SerializableStructs.ReverseBytes(val);
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// Copies the device structs back into the editor model. Equalizer coefficients and input
        /// names are not read back; only routing, input mute and the output settings are.
        /// </summary>
        public void load(MultiPreset preset)
        {
            preset.Name = basic.name.TrimEnd();
            // The routing loop uses the data sheet counts for its bounds, and the index follows
            // the same input-major order used when writing.
            for (int i = 0; i < ((preset.Parent.DataSheet as MultiDataSheet).NumberOfInputs); ++i)
                for (int j = 0; j < preset.Parent.DataSheet.NumberOfOutputs; ++j)
                    preset.InputOutputLinks[i][j].Val = routingMatrix[preset.Parent.DataSheet.NumberOfOutputs * i + j];

            for (int i = 1; i <= preset.Parent.NumberOfInputs; ++i)
            {
                preset.Inputs[i - 1].MuteActivated = inputs[i - 1].mute;
            }

            for (int i = 1; i <= preset.Parent.NumberOfOutputs; ++i)
            {
                preset.Outputs[i - 1].Name = outputs[i - 1].name.TrimEnd();
                uint val = outputs[i - 1].delay;
                val = SerializableStructs.ReverseBytes(val);
                // Inverse of the delay encoding: 120 samples at 48000 Hz gives 2.5 ms.
                preset.Outputs[i - 1].Delay = Convert.ToDouble(val) * 1000d / Convert.ToDouble(preset.Parent.SamplingRate);
                preset.Outputs[i - 1].Limiter.Peak_Activated = outputs[i - 1].limiter.peak_activated;
                preset.Outputs[i - 1].Limiter.Peak_Release_Converted = FixedPoint.from824(SerializableStructs.ReverseBytes((uint)outputs[i - 1].limiter.peak_decay));
                // Hold values are read back as plain integers after the byte swap, without a
                // fixed-point conversion.
                preset.Outputs[i - 1].Limiter.Peak_Hold_Converted = (int)SerializableStructs.ReverseBytes((uint)outputs[i - 1].limiter.peak_hold);
                preset.Outputs[i - 1].Limiter.Peak_Ratio = (int)outputs[i - 1].limiter.peak_ratio;
                preset.Outputs[i - 1].Limiter.Peak_SoftKnee = outputs[i - 1].limiter.peak_soft_knee;
                preset.Outputs[i - 1].Limiter.Peak_Threshold = Convert.ToSingle(outputs[i - 1].limiter.peak_threshold);
                preset.Outputs[i - 1].Limiter.RMS_Activated = outputs[i - 1].limiter.rms_activated;
                preset.Outputs[i - 1].Limiter.RMS_Attack_Converted = FixedPoint.from824(SerializableStructs.ReverseBytes((uint)outputs[i - 1].limiter.rms_attack));
                preset.Outputs[i - 1].Limiter.RMS_Release_Converted = FixedPoint.from824(SerializableStructs.ReverseBytes((uint)outputs[i - 1].limiter.rms_decay));
                preset.Outputs[i - 1].Limiter.RMS_Hold_Converted = (int)SerializableStructs.ReverseBytes((uint)outputs[i - 1].limiter.rms_hold);
                preset.Outputs[i - 1].Limiter.RMS_Ratio = (int)outputs[i - 1].limiter.rms_ratio;
                preset.Outputs[i - 1].Limiter.RMS_SoftKnee = outputs[i - 1].limiter.rms_soft_knee;
                preset.Outputs[i - 1].Limiter.RMS_Threshold = Convert.ToSingle(outputs[i - 1].limiter.rms_threshold);
                preset.Outputs[i - 1].Limiter.Clip_Activated = outputs[i - 1].limiter.clip_activated;
                preset.Outputs[i - 1].Limiter.Clip_Threshold = Convert.ToSingle(outputs[i - 1].limiter.clip_threshold);
                preset.Outputs[i - 1].PhaseReversed = outputs[i - 1].phaseReversed;
                // Recovers the linear gain from 8.24. Converting it to dB with rounding to 0.01
                // keeps small conversion errors from showing in the editor.
                double mult = UInt32ToDouble(outputs[i - 1].level);
                // A stored gain of zero gives negative infinity here.
                double levelInDb = 20d * Math.Log10(mult);
                preset.Outputs[i - 1].Level = Math.Round(levelInDb, 2);
                preset.Outputs[i - 1].MuteActivated = outputs[i - 1].mute;
                preset.Outputs[i - 1].TwoOhmMode = (bool)outputs[i - 1].twoOhmMode;
            }
        }

        /// <summary>
        /// Copies a struct's bytes through unmanaged memory to build the struct. data must hold at
        /// least Marshal.SizeOf(T) bytes, and anything beyond that is ignored.
        /// </summary>
        public static T DeserializeMsg<T>(byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.Copy(data, 0, ptr, size);
            T obj = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return obj;
        }
    }
}
