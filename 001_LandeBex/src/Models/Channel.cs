using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using LandeBex.Utilities;

namespace LandeBex.Models
{
    /// <summary>
    /// Base for input and output channels. Each setter updates state, raises change notification,
    /// refreshes the parent's modification date and, for device settings, sends a message to the
    /// device.
    /// </summary>
    [Serializable()]
    public abstract class Channel: INotifyPropertyChanged
    {
        private bool plotActivated = true;
        protected Equalizer equalizer;
        private Limiter limiter;
        protected string name;
        private bool muteActivated;
        private double delayInMeter;
        private double delay;
        private double level;
        private bool phaseReversed;
        protected int number;
        [NonSerialized()] private SolidColorBrush background;
        [NonSerialized()] private Color color;
        [NonSerialized()] private IChannelParent parent;

        public bool PlotActivated
        {
            get { return plotActivated; }
            set { 
                plotActivated = value;
                OnPropertyChanged("PlotActivated");
            }
        }

        public Equalizer Equalizer
        {
            get { return equalizer; }
            set {
                // The handler is moved from the old equalizer to the new one so events from a
                // replaced instance no longer reach this channel.
                equalizer.PropertyChanged -= new PropertyChangedEventHandler(equalizer_PropertyChanged);
                equalizer = value;
                equalizer.PropertyChanged += new PropertyChangedEventHandler(equalizer_PropertyChanged);
                OnPropertyChanged("Equalizer");
                parent.RefreshModificationDate();
            }
        }

        public Limiter Limiter
        {
            get { return limiter; }
            set {
                limiter.PropertyChanged -= new PropertyChangedEventHandler(limiter_PropertyChanged);
                limiter = value;
                limiter.PropertyChanged += new PropertyChangedEventHandler(limiter_PropertyChanged);
                OnPropertyChanged("Limiter");
                parent.RefreshModificationDate();
            }
        }

        public string Name
        {
            get { return name; }
            set { 
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool MuteActivated
        {
            get { return muteActivated; }
            set { 
                muteActivated = value;
                OnPropertyChanged("MuteActivated");
                this.Parent.RefreshModificationDate();
                
                Message.MessageType type;
                if (this is Input)
                    type = Message.MessageType.changeMuteOfInput;
                else
                    type = Message.MessageType.changeMuteOfOutput;

                Message message = new Message(type, new object[] { number }, new object[] { muteActivated });
                parent.sendMessage(message);
            }
        }

        public double DelayInMeter
        {
            get { return delayInMeter; }
            set { 
                // MaximalDelay is in milliseconds; dividing by 1000 and multiplying by the speed
                // of sound gives the limit in metres.
                double maximalDelayInMeter = Parent.getDatasheet().MaximalDelay / 1000.0 * NaturalConstants.SpeedOfSound;
                if (value < 0)
                    throw new ArgumentException(Properties.Resources.DelayNegativException);
                if (value > maximalDelayInMeter)
                    throw new ArgumentException(string.Format(Properties.Resources.DelayException, maximalDelayInMeter) + " m.");
                delayInMeter = value;
                // Metres become milliseconds rounded to two places; the device gets the delay in
                // samples, e.g. 10 ms at 48000 Hz gives 480.
                delay = Math.Round(value * 1000.0 / NaturalConstants.SpeedOfSound,2);
                OnPropertyChanged("DelayInMeter");
                OnPropertyChanged("Delay");
                parent.RefreshModificationDate();

                Message.MessageType type;
                if (this is Input)
                    type = Message.MessageType.changeDelayOfInput;
                else
                    type = Message.MessageType.changeDelayOfOutput;

                Message message = new Message(type, new object[] { number }, new object[] { Convert.ToInt32(((delay) * Convert.ToDouble(parent.getDatasheet().SamplingRate)) / 1000.0) });
                parent.sendMessage(message);

            }
        }

        public double Delay
        {
            get { return delay; }
            set {
                double maximalDelay = Parent.getDatasheet().MaximalDelay;
                if (value < 0)
                    throw new ArgumentException(Properties.Resources.DelayNegativException);
                if (value > maximalDelay)
                    throw new ArgumentException(string.Format(Properties.Resources.DelayException, maximalDelay) + " ms.");
                delay = value;
                // Only the metre value is rounded here; the millisecond value is sent unrounded.
                delayInMeter = Math.Round(value / 1000.0 * NaturalConstants.SpeedOfSound, 2);
                OnPropertyChanged("DelayInMeter");
                OnPropertyChanged("Delay");
                parent.RefreshModificationDate();

                Message.MessageType type;
                if (this is Input)
                    type = Message.MessageType.changeDelayOfInput;
                else
                    type = Message.MessageType.changeDelayOfOutput;

                Message message = new Message(type, new object[] { number }, new object[] { Convert.ToInt32(((Delay) * Convert.ToDouble(parent.getDatasheet().SamplingRate)) / 1000.0) });
                parent.sendMessage(message);
            }
        }

        public double Level
        {
            get { return level; }
            set { 
                // Level is in dB with an upper limit of 4 only; negative values are not bounded
                // here.
                double maximalLevel = 4.0;
                if (value > maximalLevel)
                    throw new ArgumentException(string.Format(Properties.Resources.LevelException, maximalLevel));
                level = value;
                OnPropertyChanged("Level");
                Parent.RefreshModificationDate();
                Message message;
                if (this is Input)
                    message = new Message(Message.MessageType.changeLevelOfInput, new object[] { number }, new object[] { Math.Pow(10, level / 20.0) });
                else
                    if (parent.getDatasheet() is MultiDataSheet)
                        message = new Message(Message.MessageType.changeLevelOfOutput, new object[] { number }, new object[] { Math.Pow(10, level / 20.0) });
                    else
                    {
                        // Other outputs take a byte in 0.5 dB steps offset by 207: 0 dB gives 207,
                        // -3 dB gives 201, and anything at or below -103.5 dB clamps to 0.
                        int overallValue = 207 + Convert.ToInt32(Math.Round(level/0.5));
                        int realOverallValue = overallValue > 0 ? overallValue : 0;
                        message = new Message(Message.MessageType.changeLevelOfOutputAmp, new object[] { number }, new object[] { Convert.ToByte(realOverallValue) });
                    }
                parent.sendMessage(message);
            }
        }

        public bool PhaseReversed
        {
            get { return phaseReversed; }
            set { 
                phaseReversed = value;
                OnPropertyChanged("PhaseReversed");
                Parent.RefreshModificationDate();

                Message.MessageType type;
                if (this is Input)
                    type = Message.MessageType.changePhaseOfInput;
                else
                    type = Message.MessageType.changePhaseOfOutput;

                Message message = new Message(type, new object[] { number }, new object[] { phaseReversed });
                parent.sendMessage(message);
            }
        }

        public int Number
        {
            get { return number; }
        }

        public SolidColorBrush Background
        {
            get { return background; }
            set { background = value; }
        }

        public Color Color
        {
            get { return color; }
            set { 
                color = value;
                OnPropertyChanged("Color");
            }
        }

        public IChannelParent Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public Channel(int number, IChannelParent parent)
        {
            this.number = number;
            this.parent = parent;
            this.name = "";
            this.equalizer = new Equalizer(this);
            this.limiter = new Limiter(this);

            color = ColorUtilities.NumberToColor(number);
            background = new SolidColorBrush(color);

            this.equalizer.PropertyChanged += new PropertyChangedEventHandler(equalizer_PropertyChanged);
            this.limiter.PropertyChanged += new PropertyChangedEventHandler(limiter_PropertyChanged);
        }

        private void limiter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Parent.RefreshModificationDate();
        }

        protected abstract void equalizer_PropertyChanged(object sender, PropertyChangedEventArgs e);
        
        public virtual void Reset(bool sendMessages)
        {
            PlotActivated = true;
            Name = "";
            this.equalizer.Reset(sendMessages);
            // Limiters are reset only on outputs of a MultiDevice, and on output 1 of a
            // BeamDevice.
            if (this.Parent.getDevice() is MultiDevice && this is Output)
            {
                this.limiter.Reset(sendMessages);
            }
            else
                if (this.Parent.getDevice() is BeamDevice && this is Output && this.Number == 1)
                {
                    this.limiter.Reset(sendMessages);
                }
            MuteActivated = false;
            PhaseReversed = false;
            Level = 0;
            // Setting Delay to 0 also zeroes DelayInMeter and sends a zero-sample delay.
            Delay = 0;
        }

        public void Load(Channel c, bool disableLEDs, bool sendMessages)
        {
            Message message;

            // The LED timer is switched off for the whole load and back on afterwards; if a setter
            // throws in between, it stays off.
            if (disableLEDs)
            {
                message = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                this.Parent.getDevice().sendMessage(message);
            }
            PlotActivated = c.plotActivated;
            Name = c.name;
            this.Equalizer.Load(c.equalizer, sendMessages);
            // Only outputs carry limiter settings that are copied.
            if (c is Output)
                this.Limiter.Load(c.limiter, sendMessages);
            MuteActivated = c.muteActivated;
            PhaseReversed = c.phaseReversed;
            Level = c.level;
            // Delay is loaded after Level so each value goes through its setter's range checks and
            // device message.
            Delay = c.delay;
            if (disableLEDs)
            {
                message = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                this.Parent.getDevice().sendMessage(message);
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
