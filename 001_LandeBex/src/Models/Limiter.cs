using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace LandeBex.Models
{
    /// <summary>
    /// Output limiter with RMS, peak and clip sections; thresholds are in volts, times in
    /// milliseconds, and changes are forwarded to the device through the owning channel's parent.
    /// </summary>
    [Serializable]
    public class Limiter : INotifyPropertyChanged, IWriteableToDocument
    {
        public static int rms_point_density = 106;
        static int rms_range_minimum = -135;
        static int rms_range_maximum = 21;
        /// <summary>
        /// (135 + 21) / (106 - 2) = 1.5 per point.
        /// </summary>
        public static double rms_range_step_size = (double)((double)(Math.Abs(rms_range_minimum) + rms_range_maximum) / (double)(rms_point_density - 1 - 1));
        public static double rms_max = 150; //dB
        
        public double RMS_Max
        {
            get { return rms_max; }
        }

        //peak limiter
        public static int peak_point_density = 122;
        static int peak_range_minimum = -140;
        static int peak_range_maximum = 40;
        /// <summary>
        /// (140 + 40) / (122 - 2) = 1.5 per point.
        /// </summary>
        public static double peak_range_step_size = (double)((double)(Math.Abs(peak_range_minimum) + peak_range_maximum) / (double)(peak_point_density - 1 - 1));
        public static double peak_max = 250; //dB

        public double Peak_Max
        {
            get { return peak_max; }
        }

        public static int clip_point_density = 122;
        static int clip_range_minimum = -140;
        static int clip_range_maximum = 40;
        /// <summary>
        /// Same grid as the peak limiter: (140 + 40) / 120 = 1.5.
        /// </summary>
        public static double clip_range_step_size = (double)((double)(Math.Abs(clip_range_minimum) + clip_range_maximum) / (double)(clip_point_density - 1 - 1));
        public static double clip_max = 250; //dB

        public double Clip_Max
        {
            get { return clip_max; }
        }

        public double Peak_StepSize
        {
            get { return peak_range_step_size; }
        }

        public double Clip_StepSize
        {
            get { return clip_range_step_size; }
        }

        private bool isProtected = false;

        public bool IsProtected
        {
            get { return isProtected; }
            set { isProtected = value; OnPropertyChanged("IsProtected"); }
        }

        private Channel parent;

        public Channel Parent
        {
            get { return parent; }
        }


        /// <summary>
        /// Thresholds start at the channel's datasheet maxima, so the parent must already be
        /// attached to a datasheet and Number must be 1-based.
        /// </summary>
        public Limiter(Channel parent)
        {
            this.parent = parent;

            this.rms_threshold = RMS_Maximum;
            this.peak_threshold = Peak_Maximum;
            this.clip_threshold = Clip_Maximum;
        }

        public double RMS_Maximum
        {
            get
            {
                // Channel numbers are 1-based; Number 0 or a number past the datasheet array
                // throws an index error.
                return parent.Parent.getDatasheet().RMSVoltageMax[parent.Number - 1];
            }
        }

        public double RMS_StepSize
        {
            get
            {
                return rms_range_step_size;
            }
        }

        private bool rms_activated = false;

        public bool RMS_Activated
        {
            get { return rms_activated; }
            set { rms_activated = value; OnPropertyChanged("RMS_Activated"); }
        }

        private double rms_threshold;

        public double RMS_Threshold
        {
            get
            {
                return rms_threshold;

            }
            set
            {
                // Zero and negative thresholds are rejected; the threshold must be strictly
                // positive.
                if (value <= 0)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MinExceptionString, 0) + " Volt.");
                }
                else
                {
                    rms_threshold = value;
                    // Threshold and ratio send nothing here; the curve goes to the device only
                    // through updateRMSDataPoints.
                    OnPropertyChanged("RMS_Threshold");
                }
            }
        }

        private int rms_attack = 1;

        public int RMS_Attack
        {
            get { return rms_attack; }
            set
            {
                // Set attack limits.
                int minAttackTime = 1; // Set minimum attack time in milliseconds.
                int maxAttackTime = 10000; // Set maximum attack time in milliseconds (10 seconds).

                if (value < minAttackTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, minAttackTime) + " ms.");
                }
                else if (value > maxAttackTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, maxAttackTime) + " ms.");
                }
                else
                {
                    rms_attack = value;
                    OnPropertyChanged("RMS_Attack");
                    // Attack, hold and release resend all three RMS time parameters together on
                    // every change.
                    sendRMSParametersMessage();
                }
            }
        }

        private int rms_hold = 0;

        public int RMS_Hold
        {
            get { return rms_hold; }
            set
            {
                // Set hold limits.
                int minHoldTime = 0; // Set minimum hold time in milliseconds.
                int maxHoldTime = 2000; // Set maximum hold time in milliseconds (2 seconds).

                if (value < minHoldTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, minHoldTime) + " ms.");
                }
                else if (value > maxHoldTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, maxHoldTime) + " ms.");
                }
                else
                {
                    rms_hold = value;
                    OnPropertyChanged("RMS_Hold");
                    sendRMSParametersMessage();
                }
            }
        }

        private bool rms_softKnee = false;

        public bool RMS_SoftKnee
        {
            get { return rms_softKnee; }
            set { rms_softKnee = value; OnPropertyChanged("RMS_SoftKnee"); }
        }

        private int rms_ratio = 1;

        public int RMS_Ratio
        {
            get { return rms_ratio; }
            set
            {
                int min = 1;
                int max = 100;

                if (value < min)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, " 1:" + min.ToString()));
                }
                else if (value > max)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, " 1:" + max.ToString()));
                }
                else
                {
                    rms_ratio = value;
                    OnPropertyChanged("RMS_Ratio");
                }
            }
        }

        private int rms_release = 1;

        public int RMS_Release
        {
            get { return rms_release; }
            set
            {
                // Set release limits.
                int minReleaseTime = 1; // Set minimum release time in milliseconds.
                // Upper bound 10541 ms.
                int maxReleaseTime = 10541; // Set maximum release time in milliseconds (10,541 ms, approximately 10.541 seconds).


                if (value < minReleaseTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, minReleaseTime) + " ms.");
                }
                else if (value > maxReleaseTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, maxReleaseTime) + " ms.");
                }
                else
                {
                    rms_release = value;
                    OnPropertyChanged("RMS_Release");
                    sendRMSParametersMessage();
                }

            }
        }

        public double RMS_Attack_Converted
        {
            get
            {
                // tau = 20000 / (attack * ln 10); the device value is 10^(tau / (10 * fs)) - 1.
                // Attack 1 ms at 48000 Hz: tau ≈ 8686, result ≈ 0.0426.
                double attackTau = 20000.0 / (rms_attack * Math.Log(10));
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                return Math.Pow(10, attackTau / (10.0 * samplingRate)) - 1;
            }
            set
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                double div = Math.Log10(value + 1) * 10 * samplingRate;

                // Inverts the getter, rounding the attack time up to a whole millisecond; the
                // attack setter then enforces 1..10000 ms.
                RMS_Attack = Convert.ToInt32(Math.Ceiling(20000.0 / (div * Math.Log(10))));
            }
        }

        public int RMS_Hold_Converted
        {
            get
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                // Milliseconds to samples with integer division: 2000 ms at 48000 Hz gives 96000
                // samples, and fractions of a sample are dropped.
                return (rms_hold * samplingRate) / 1000;
            }
            set
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                // Samples back to milliseconds; Convert.ToInt32 rounds to the nearest value, ties
                // to even.
                RMS_Hold = Convert.ToInt32(((double)value / samplingRate) * 1000);
            }
        }

        public double RMS_Release_Converted
        {
            get
            {
                // Release.
                double releaseTau = 20000.0 / (rms_release * Math.Log(10));
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                // Release coefficient = tau / (96 * fs). Release 1 ms at 48000 Hz: 8686 / 4608000
                // ≈ 0.00188.
                return releaseTau / (96 * samplingRate);
            }
            set
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                double div = value * (96 * samplingRate);
                // A zero coefficient divides by zero, and the resulting infinity makes
                // Convert.ToInt32 throw an OverflowException.
                RMS_Release = Convert.ToInt32(20000.0 / (div * Math.Log(10)));
            }
        }

        public void updateRMSDataPoints()
        {
            // Sends the static curve (on/off, threshold, ratio, knee) as one message, separate
            // from the time parameters.
            Message message = new Message(Message.MessageType.changeRMSLimiterCurveOfOutput, new object[] { parent.Number }, new object[] { rms_activated, RMS_Threshold, rms_ratio, rms_softKnee });
            parent.Parent.sendMessage(message);
        }
        private void sendRMSParametersMessage()
        {
            Message message = new Message(Message.MessageType.changeRMSLimiterParametersOfOutput, new object[] { parent.Number }, new object[] { RMS_Attack_Converted, Convert.ToInt32(RMS_Hold_Converted), RMS_Release_Converted });
            parent.Parent.sendMessage(message);
        }

        /// <summary>
        /// Curve used for plotting: unity below the threshold, slope 1/ratio above it. Threshold 2,
        /// ratio 4, input 6 gives 3.
        /// </summary>
        public double RMS_FuncPlot(double i)
        {
            if (i <= rms_threshold)
            {
                return i;
            }
            else
            {
                return rms_threshold - ((rms_threshold - i) / rms_ratio);
            }
        }

        public double Peak_Maximum
        {
            get
            {
                return parent.Parent.getDatasheet().PeakVoltageMax[parent.Number - 1];
            }
        }

        private bool peak_activated = false;

        public bool Peak_Activated
        {
            get { return peak_activated; }
            set { peak_activated = value; OnPropertyChanged("Peak_Activated"); }
        }

        private double peak_threshold;

        public double Peak_Threshold
        {
            get
            {
                return peak_threshold;

            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MinExceptionString, 0));
                }
                else
                {
                    peak_threshold = value;
                    OnPropertyChanged("Peak_Threshold");
                }
            }
        }

        public int Peak_Hold_Converted
        {
            get
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                // Same millisecond-to-sample conversion as RMS hold.
                return (peak_hold * samplingRate) / 1000;
            }
            set
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                Peak_Hold = Convert.ToInt32(((double)value / samplingRate) * 1000);
            }
        }

        private int peak_hold = 0;

        public int Peak_Hold
        {
            get { return peak_hold; }
            set
            {
                // Set hold limits.
                int minHoldTime = 0; // Set minimum hold time in milliseconds.
                int maxHoldTime = 2000; // Set maximum hold time in milliseconds (2 seconds).

                if (value < minHoldTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, minHoldTime));
                }
                else if (value > maxHoldTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, maxHoldTime));
                }
                else
                {
                    peak_hold = value;
                    OnPropertyChanged("Peak_Hold");
                    sendPeakParametersMessage();
                }
            }
        }

        private int peak_release = 1;

        public int Peak_Release
        {
            get { return peak_release; }
            set
            {
                // Set release limits.
                int minReleaseTime = 1; // Set minimum release time in milliseconds.
                int maxReleaseTime = 10541; // Set maximum release time in milliseconds (10,541 ms, approximately 10.541 seconds).


                if (value < minReleaseTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, minReleaseTime));
                }
                else if (value > maxReleaseTime)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, maxReleaseTime));

                }
                else
                {
                    peak_release = value;
                    OnPropertyChanged("Peak_Release");
                    sendPeakParametersMessage();
                }
            }
        }

        public double Peak_Release_Converted
        {
            get
            {
                // Release.
                double releaseTau = 20000.0 / (peak_release * Math.Log(10));
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                // Same release coefficient formula as the RMS limiter.
                return releaseTau / (96.0 * samplingRate);
            }
            set
            {
                int samplingRate = parent.Parent.getDatasheet().SamplingRate;
                double div = value * (96 * samplingRate);
                Peak_Release = Convert.ToInt32(20000.0 / (div * Math.Log(10)));
            }
        }

        private bool peak_softKnee = false;

        public bool Peak_SoftKnee
        {
            get { return peak_softKnee; }
            set { peak_softKnee = value; OnPropertyChanged("Peak_SoftKnee"); }
        }

        private int peak_ratio = 1;

        public int Peak_Ratio
        {
            get { return peak_ratio; }
            set
            {
                int min = 1;
                int max = 100;
                if (value < min)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, " 1:" + min.ToString()));
                }
                else if (value > max)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MaxExceptionString, " 1:" + max.ToString()));
                }
                else
                {
                    peak_ratio = value;
                    OnPropertyChanged("Peak_Ratio");
                }
            }
        }
        /// <summary>
        /// The peak limiter has no attack setting, so only hold and release are sent.
        /// </summary>
        private void sendPeakParametersMessage()
        {
            Message message = new Message(Message.MessageType.changePeakLimiterParametersOfOutput, new object[] { parent.Number }, new object[] { Convert.ToInt32(Peak_Hold_Converted), Peak_Release_Converted });
            parent.Parent.sendMessage(message);
        }

        public double Peak_FuncPlot(double i)
        {
            if (i <= peak_threshold)
            {
                return i;
            }
            else
            {
                return peak_threshold - ((peak_threshold - i) / peak_ratio);
            }
        }

        public void updatePeakDataPoints()
        {
            Message message = new Message(Message.MessageType.changePeakLimiterCurveOfOutput, new object[] { parent.Number }, new object[] { peak_activated, Peak_Threshold, peak_ratio, peak_softKnee });
            parent.Parent.sendMessage(message);
        }

        public double Clip_Maximum
        {
            get
            {
                // The clip maximum comes from the same peak-voltage table as the peak limiter.
                return parent.Parent.getDatasheet().PeakVoltageMax[parent.Number - 1];
            }
        }

        private bool clip_activated = false;

        public bool Clip_Activated
        {
            get { return clip_activated; }
            set { clip_activated = value; OnPropertyChanged("Clip_Activated"); }
        }

        private double clip_threshold;

        public double Clip_Threshold
        {
            get
            {
                return clip_threshold;

            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.MinExceptionString, 0));
                }
                else
                {
                    clip_threshold = value;
                    OnPropertyChanged("Clip_Threshold");
                }
            }
        }

        /// <summary>
        /// Clipping is plotted as a ratio of 1000: almost flat above the threshold.
        /// </summary>
        public double Clip_FuncPlot(double i)
        {
            double factor = 1000;
            if (i <= clip_threshold)
            {
                return i;
            }
            else
            {
                return clip_threshold - ((clip_threshold - i) / factor);
            }
        }

        public void updateClipDataPoints()
        {
            Message message = new Message(Message.MessageType.changeClipLimiterCurveOfOutput, new object[] { parent.Number }, new object[] { clip_activated, clip_threshold });
            parent.Parent.sendMessage(message);
        }

        /// <summary>
        /// Sending is switched off while the defaults are set, so each setter does not send its own
        /// message; the full limiter state is then sent once at the end.
        /// </summary>
        public void Reset(bool sendMessage)
        {
            bool tmpSendMessagesActivated = this.parent.Parent.GetSendMessagesActivated();
            this.parent.Parent.SetSendMessagesActivated(false);

            this.IsProtected = false;

            RMS_Threshold = RMS_Maximum;
            
            RMS_Ratio = 1;

            RMS_Attack = 1;
            
            RMS_Hold = 0;
            
            RMS_Release = 1;
            
            RMS_Activated = false;
            RMS_SoftKnee = false;

            //Peak
            Peak_Threshold = Peak_Maximum;

            Peak_Ratio = 1;

            Peak_Hold = 0;

            Peak_Release = 1;

            Peak_Activated = false;
            Peak_SoftKnee = false;

            //Clip
            Clip_Threshold = Clip_Maximum;

            Clip_Activated = false;

            if (sendMessage)
            {
                // Sending is turned back on only when requested; otherwise it stays off after the
                // call, even if it was on before.
                this.parent.Parent.SetSendMessagesActivated(true);
            }

            // The final send depends on the state before the call. If sending was on but
            // sendMessage is false, it now goes out while sending is off.
            if (tmpSendMessagesActivated)
            {
                sendLimiter();
            }
        }

        /// <summary>
        /// Copies every setting from l through the checked setters, so l's values must already lie
        /// in their valid ranges. Messages are handled as in Reset.
        /// </summary>
        public void Load(Limiter l, bool sendMessage)
        {
            bool tmpSendMessagesActivated = this.parent.Parent.GetSendMessagesActivated();
            this.parent.Parent.SetSendMessagesActivated(false);

            this.IsProtected = l.IsProtected;
            
            RMS_Threshold = l.RMS_Threshold;
            
            RMS_Ratio = l.RMS_Ratio;
            
            RMS_Attack = l.RMS_Attack;
            
            RMS_Hold = l.RMS_Hold;
            
            RMS_Release = l.RMS_Release;
            
            RMS_Activated = l.RMS_Activated;
            RMS_SoftKnee = l.RMS_SoftKnee;

            //peak
            Peak_Threshold = l.Peak_Threshold;

            Peak_Ratio = l.Peak_Ratio;

            Peak_Hold = l.Peak_Hold;

            Peak_Release = l.Peak_Release;

            Peak_Activated = l.Peak_Activated;
            Peak_SoftKnee = l.Peak_SoftKnee;

            //clip
            Clip_Threshold = l.Clip_Threshold;

            Clip_Activated = l.Clip_Activated;

            if (sendMessage)
            {
                this.parent.Parent.SetSendMessagesActivated(true);
            }

            if (tmpSendMessagesActivated)
            {
                sendLimiter();
            }
        }
        /// <summary>
        /// Curves are sent before the time parameters for RMS, then peak, then clip.
        /// </summary>
        private void sendLimiter()
        {
            updateRMSDataPoints();
            updatePeakDataPoints();
            updateClipDataPoints();
            sendRMSParametersMessage();
            sendPeakParametersMessage();
        }
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Limiter");

            writer.WriteElementString("IsProtected", isProtected.ToString().ToLower());

            // peak limiter
            writer.WriteStartElement("PeakLimiter");
            writer.WriteElementString("Activated", peak_activated.ToString().ToLower());
            writer.WriteElementString("Ratio", peak_ratio.ToString());
            writer.WriteElementString("Threshold", peak_threshold.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Hold", peak_hold.ToString());
            writer.WriteElementString("Release", peak_release.ToString());
            writer.WriteElementString("SoftKnee", peak_softKnee.ToString().ToLower());
            // WriteFullEndElement writes an explicit end tag, never a self-closing one, so the
            // reader's ReadStartElement/ReadEndElement pair always sees both tags.
            writer.WriteFullEndElement(); // PeakLimiter

            // rms limiter
            writer.WriteStartElement("RMSLimiter");
            writer.WriteElementString("Activated", rms_activated.ToString().ToLower());
            writer.WriteElementString("Ratio", rms_ratio.ToString());
            writer.WriteElementString("Threshold", rms_threshold.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Attack", rms_attack.ToString());
            writer.WriteElementString("Hold", rms_hold.ToString());
            writer.WriteElementString("Release", rms_release.ToString());
            writer.WriteElementString("SoftKnee", rms_softKnee.ToString().ToLower());
            writer.WriteFullEndElement(); // RMSLimiter


            // clip limiter
            writer.WriteStartElement("ClipLimiter");
            writer.WriteElementString("Activated", clip_activated.ToString().ToLower());
            writer.WriteElementString("Threshold", clip_threshold.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteFullEndElement(); // ClipLimiter

            writer.WriteEndElement(); // Limiter
        }

        /// <summary>
        /// The Limiter wrapper is optional on entry; the closing end element is always consumed.
        /// </summary>
        public static Limiter readFromDocument(Channel parent, XmlReader reader)
        {
            Limiter limiter = new Limiter(parent);

            reader.MoveToContent();//necessary: because ReadElementContentAs-methods leaves reader without valid content

            if (reader.Name == "Limiter")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }

            while (reader.Name != "Limiter" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Version":
                        reader.Read();
                        // Only version 1.1 is accepted, and the version element's text is checked
                        // before the reader moves past it.
                        if (reader.Value != "1.1")
                        {
                            throw new Exception(LandeBex.Properties.Resources.FileVersionDoesNotMatch);
                        }
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "IsProtected":
                        limiter.IsProtected = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "PeakLimiter":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        // Unknown child names in this inner loop match no case and do not advance
                        // the reader.
                        while (reader.Name != "PeakLimiter" && reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "Activated":
                                    limiter.Peak_Activated = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                    break;
                                case "Ratio":
                                    limiter.Peak_Ratio = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "Threshold":
                                    limiter.Peak_Threshold = reader.ReadElementContentAsDouble();
                                    reader.MoveToContent();
                                    break;
                                case "Hold":
                                    limiter.Peak_Hold = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "Release":
                                    limiter.Peak_Release = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "SoftKnee":
                                    limiter.Peak_SoftKnee = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                    break;
                            }
                        }
                        reader.ReadEndElement(); // PeakLimiter
                        reader.MoveToContent();
                        break;
                    case "RMSLimiter":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.Name != "RMSLimiter" && reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "Activated":
                                    limiter.RMS_Activated = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                    break;
                                case "Ratio":
                                    limiter.RMS_Ratio = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "Threshold":
                                    limiter.RMS_Threshold = reader.ReadElementContentAsDouble();
                                    reader.MoveToContent();
                                    break;
                                case "Attack":
                                    limiter.RMS_Attack = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "Hold":
                                    limiter.RMS_Hold = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "Release":
                                    limiter.RMS_Release = reader.ReadElementContentAsInt();
                                    reader.MoveToContent();
                                    break;
                                case "SoftKnee":
                                    limiter.RMS_SoftKnee = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                    break;
                            }
                        }
                        reader.ReadEndElement(); // RMSLimiter
                        reader.MoveToContent();
                        break;
                    case "ClipLimiter":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.Name != "ClipLimiter" && reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "Activated":
                                    limiter.Clip_Activated = reader.ReadElementContentAsBoolean();
                                    reader.MoveToContent();
                                    break;
                                case "Threshold":
                                    limiter.Clip_Threshold = reader.ReadElementContentAsDouble();
                                    reader.MoveToContent();
                                    break;
                            }
                        }
                        reader.ReadEndElement(); // ClipLimiter
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }

                reader.MoveToContent();
            }

            reader.ReadEndElement(); //Limiter

            return limiter;
        }
        /// <summary>
        /// The event is left out of binary serialization so that subscribers are not serialized
        /// along with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
