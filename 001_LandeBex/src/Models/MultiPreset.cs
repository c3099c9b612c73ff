/*
 * Holds one preset of a multi-channel device: a list of Input and Output channels, a name, a note
 * and a matrix of input-to-output link flags. It reads its channel counts, levels, communicator
 * and message switch from the owning MultiDevice. The Name setter, Load and Reset send messages
 * through that device, while the constructors assign fields directly and send nothing.
 * WriteToDocument and readFromDocument carry the preset through XML as child elements in a fixed
 * order. On reading, elements are matched by name and may arrive in any order. sendMessage adds
 * this preset's number to FIR sector requests before handing messages to the device.
 */
using LandeBex.Misc;
using LandeBex.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace LandeBex.Models
{
    [Serializable()]
    public class MultiPreset : Preset, INotifyPropertyChanged, IChannelParent, IWriteableToDocument
    {
        /// <summary>
        /// Jagged matrix indexed [input index][output index], both zero-based. The wrappers carry
        /// the one-based channel numbers.
        /// </summary>
        private BooleanWrapper[][] inputOutputLinks;

        public String Name
        {
            get { return this.name; }
            // The new name is sent to the device as a change-of-current-preset-name message, so
            // every assignment through this property also goes out to the device.
            set { this.name = value; this.OnPropertyChanged("Name"); this.Parent.sendMessage(new Message(Message.MessageType.changeNameOfCurrentPreset, new object[] { }, new object[] { this.name })); }
        }

        public BooleanWrapper[][] InputOutputLinks
        {
            get { return inputOutputLinks; }
            set { inputOutputLinks = value; OnPropertyChanged("InputOutputLinks"); }
        }

        public MultiDevice Parent
        {
            get { return this.parent as MultiDevice; }
        }

        /// <summary>
        /// Channels are numbered from 1 up to the device's input and output counts. The link matrix
        /// is built last because InitializeInputOutputLinks sizes it from the same counts. The name
        /// goes into the field directly, so no rename message is sent.
        /// </summary>
        public MultiPreset(int number, String name, MultiDevice parent)
        {
            this.name = name;
            this.number = number;
            this.note = "";
            this.parent = parent;
            this.inputs = new ObservableCollection<Input>();
            for (int i = 1; i <= parent.NumberOfInputs; i++)
            {
                this.inputs.Add(new Input(i, this));
            }

            this.outputs = new ObservableCollection<Output>();
            for (int i = 1; i <= parent.NumberOfOutputs; i++)
            {
                this.outputs.Add(new Output(i, this));
            }

            this.RefreshModificationDate();
            this.InitializeInputOutputLinks();
        }

        /// <summary>
        /// Same as the named constructor but with an empty name. readFromDocument uses this
        /// constructor and then overwrites whatever the document supplies.
        /// </summary>
        public MultiPreset(int number, MultiDevice parent)
        {
            this.number = number;
            this.name = "";
            this.note = "";
            this.parent = parent;
            this.inputs = new ObservableCollection<Input>();
            for (int i = 1; i <= parent.NumberOfInputs; i++)
            {
                this.inputs.Add(new Input(i, this));
            }

            this.outputs = new ObservableCollection<Output>();
            for (int i = 1; i <= parent.NumberOfOutputs; i++)
            {
                this.outputs.Add(new Output(i, this));
            }

            this.RefreshModificationDate();
            this.InitializeInputOutputLinks();
        }

        /// <summary>
        /// Allocates one row per input and one wrapper per output, all false. For example, 2 inputs
        /// and 4 outputs give 8 wrappers, and [1][3] holds input 2, output 4. Each wrapper is
        /// subscribed, so toggling any link refreshes the modification date.
        /// </summary>
        public void InitializeInputOutputLinks()
        {
            this.inputOutputLinks = new BooleanWrapper[this.parent.NumberOfInputs][];
            for (int i = 0; i < this.parent.NumberOfInputs; i++)
            {
                this.inputOutputLinks[i] = new BooleanWrapper[this.parent.NumberOfOutputs];
            }

            for (int i = 0; i < this.parent.NumberOfInputs; i++)
            {
                for (int j = 0; j < this.parent.NumberOfOutputs; j++)
                {
                    this.inputOutputLinks[i][j] = new BooleanWrapper(false, this, i + 1, j + 1);
                    this.inputOutputLinks[i][j].PropertyChanged += new PropertyChangedEventHandler(inputOutputLinks_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Shared handler for every link wrapper; it only stamps the modification date.
        /// </summary>
        void inputOutputLinks_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RefreshModificationDate();
        }

        /// <summary>
        /// Loops over the channel collections, whose counts match the matrix because both come from
        /// the device's counts. It assigns Val and keeps the wrappers, so the handlers attached in
        /// InitializeInputOutputLinks stay attached.
        /// </summary>
        public void ResetInputOutputLinks()
        {
            for (int i = 0; i < this.inputs.Count; i++)
            {
                for (int j = 0; j < this.outputs.Count; j++)
                {
                    this.InputOutputLinks[i][j].Val = false;
                }
            }
        }
        
        public void Reset(Boolean sendMessages)
        {
            // For example, number 3 yields "Preset 3". Going through the Name setter also sends
            // the rename to the device.
            this.Name = "Preset " + this.number.ToString();
            this.Note = "";
            this.RefreshModificationDate();
            this.ResetInputOutputLinks();
            // Raised explicitly because the array reference has not changed, so bindings would not
            // otherwise learn that its contents were cleared.
            OnPropertyChanged("InputOutputLinks");
            foreach (Output f in this.outputs)
            {
                f.Reset(sendMessages);
            }

            foreach (Input f2 in this.inputs)
            {
                f2.Reset(sendMessages);
            }
        }

        public Boolean GetAdminMode()
        {
            return this.parent.mainViewModel.AdminMode;
        }

        /// <summary>
        /// Copies another preset into this one: name and note through their setters, then link
        /// values element by element, then inputs and outputs paired by position. The source must
        /// have at least as many inputs, outputs and link cells as this preset, or indexing throws.
        /// The disableLEDs flag passed to every channel is false.
        /// </summary>
        public void Load(MultiPreset preset, Boolean sendMessages)
        {
            bool disableLEDs = false;
            
            this.Name = preset.name;
            this.Note = preset.note;

            for (int i = 0; i < this.inputs.Count; i++)
            {
                for (int j = 0; j < this.outputs.Count; j++)
                {
                    // Copies only the boolean values, so this preset keeps its own wrappers and
                    // their subscriptions.
                    this.InputOutputLinks[i][j].Val = preset.InputOutputLinks[i][j].Val;
                }
            }

            // The counter pairs the nth channel here with the nth channel of the source preset.
            int inputCounter = 0;
            foreach (Input f2 in this.inputs)
            {
                f2.Load(preset.inputs[inputCounter++], disableLEDs,  sendMessages);
            }

            int outputCounter = 0;
            foreach (Output f in this.outputs)
            {
                f.Load(preset.outputs[outputCounter++], disableLEDs, sendMessages);
            }
        }

        /// <summary>
        /// Levels live on the device, indexed by the index argument. For an Input, isSecondary
        /// chooses the secondary list over the primary one. Any other channel reads OutputLevels,
        /// and isSecondary is then ignored.
        /// </summary>
        public Double getChannelLevel(Int32 index, Channel channel, bool isSecondary)
        {
            if (channel is Input) 
                if (isSecondary)
                    return this.parent.InputSecondaryLevels[index];
                else return this.parent.InputPrimaryLevels[index];
            else return this.parent.OutputLevels[index];
        }

        /// <summary>
        /// Writes into the same device lists that getChannelLevel reads from.
        /// </summary>
        public void setChannelLevel(Int32 index, Double value, Channel channel, bool isSecondary)
        {
            if (channel is Input)
                if (isSecondary)
                    this.parent.InputSecondaryLevels[index] = value;
                else this.parent.InputPrimaryLevels[index] = value;
            else this.parent.OutputLevels[index] = value;
        }

        public ICommunicator getCommunicator()
        {
            return this.parent.Communicator;
        }

        public DataSheet getDatasheet()
        {
            return this.parent.DataSheet;
        }

        /// <summary>
        /// Returns a new collection holding all channels of the same kind, the given channel
        /// included. Changing that collection does not change this preset's lists.
        /// </summary>
        public ObservableCollection<Channel> GetNeighbourChannels(Channel channel)
        {
            if (channel is Input)
                return new ObservableCollection<Channel>(this.inputs);
            else return new ObservableCollection<Channel>(this.outputs);
        }

        /// <summary>
        /// The switch lives on the device, so it holds for every preset of that device.
        /// </summary>
        public void SetSendMessagesActivated(bool value)
        {
            this.parent.SendMessagesActivated = value;
        }
         public bool GetSendMessagesActivated()
         {
            return this.parent.SendMessagesActivated;
         }

        public Device getDevice()
        {
            return Parent;
        }

        #region Saving and Loading
        /// <summary>
        /// Writes a Preset element whose children come in this order: InputOutputLinks, Inputs,
        /// ModificationDate, Name, Note, Outputs.
        /// </summary>
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Preset");

            writer.WriteStartElement("InputOutputLinks");
            // Row-major order with the input as the outer loop. With 2 inputs and 4 outputs, the
            // first four link elements belong to input 1. readFromDocument reads them back in the
            // same order.
            for (int i = 0; i < this.inputs.Count; i++)
            {
                for (int j = 0; j < this.outputs.Count; j++)
                {
                    BooleanWrapper bw = this.inputOutputLinks[i][j];
                    // Lower-cased so the text is "true" or "false", which
                    // ReadElementContentAsBoolean accepts when reading back.
                    writer.WriteElementString("link", bw.Val.ToString().ToLower());
                }    
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Inputs");
            foreach (Input input in this.inputs)
            {
                input.WriteToDocument(writer);
            }
            writer.WriteEndElement();

            // The date is written in the German culture format, and readFromDocument parses it
            // with that same culture. Both sides must stay on the same culture.
            writer.WriteElementString("ModificationDate", this.modificationDate.ToString(CultureInfo.CreateSpecificCulture("de-DE")));
            writer.WriteElementString("Name", this.name.ToString());
            writer.WriteElementString("Note", this.note.ToString());

            writer.WriteStartElement("Outputs");
            foreach (Output output in this.outputs)
            {
                output.WriteToDocument(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        /// <summary>
        /// Starts from a fresh preset with default channels and all links false, then overwrites
        /// only what the document contains. Any element name not handled in the switch throws.
        /// </summary>
        public static MultiPreset readFromDocument(int number, MultiDevice parent, XmlReader reader)
        {
            MultiPreset preset = new MultiPreset(number, parent);

            reader.MoveToContent();
            // The Preset wrapper is optional. If the reader is already inside it, reading starts
            // at the first child.
            if (reader.Name == "Preset")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            // Loops until it reaches an end element, normally the closing Preset tag. The
            // ReadEndElement after the loop consumes that tag.
            while (reader.Name != "Preset" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    // A Version element whose text is not "1.1" aborts loading with the version
                    // mismatch message.
                    case "Version":
                        reader.Read();
                        if (reader.Value != "1.1") throw new Exception(Resources.FileVersionDoesNotMatch);
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "InputOutputLinks":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        // Reads inputs×outputs link elements in the same row-major order
                        // WriteToDocument produces.
                        while (reader.Name == "link")
                        {
                            for (int i = 0; i < parent.NumberOfInputs; i++)
                            {
                                for (int j = 0; j < parent.NumberOfOutputs; j++)
                                {
                                    preset.inputOutputLinks[i][j].Val = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                }
                            }
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "Inputs":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        for (int i = 0; reader.Name == "Input"; i++)
                        {
                            // Replaces the constructed input at position i with the one read from
                            // the document, numbered i + 1.
                            preset.Inputs[i] = Input.readFromDocument(i + 1, preset, reader);
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "ModificationDate":
                        // Parsed with the same culture WriteToDocument used to format the date.
                        preset.ModificationDate = DateTime.Parse(reader.ReadElementContentAsString(),CultureInfo.CreateSpecificCulture("de-DE"));
                        reader.MoveToContent();
                        break;
                    case "Name":
                        // Assigned through the Name setter, so loading a preset also sends its
                        // name to the device.
                        preset.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "Note":
                        preset.Note = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "Outputs":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        for (int i = 0; reader.Name == "Output"; i++)
                        {
                            preset.Outputs[i] = Output.readFromDocument(i + 1, preset, reader);
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            return preset;
        }

        /// <summary>
        /// For requestFIRSector messages, the parameters are rebuilt with this preset's number in
        /// front. For example, [a, b] becomes [number, a, b]. The message object itself is changed.
        /// Other messages pass to the device unchanged.
        /// </summary>
        public void sendMessage(Message message, Boolean waitForAnswer)
        {
            if (message.Type == Message.MessageType.requestFIRSector)
            {
                object[] newParm = new object[message.Parameters.Length + 1];
                newParm[0] = this.number;
                Array.Copy(message.Parameters, 0, newParm, 1, message.Parameters.Length);
                message.Parameters = newParm;
            }
            this.parent.sendMessage(message, waitForAnswer);
        }

        /// <summary>
        /// The one-argument form always waits for an answer.
        /// </summary>
        public void sendMessage(Message message)
        {
            this.sendMessage(message, true);
        }
        #endregion
    }
}
