using System;
using System.ComponentModel;
using System.Windows.Automation;

namespace LandeBex.Models
{
    /// <summary>
    /// Holds one device message: its type, its positional parameters and values, a status and a
    /// creation time. It implements INotifyPropertyChanged, so bindings are told when a property
    /// changes.
    /// </summary>
    public class Message : INotifyPropertyChanged
    {
        /// <summary>
        /// describes status of message (sent, received, error)
        /// </summary>
        public enum MessageStatus
        {
            /// <summary>
            /// Status names are lowercase and the value is set by the code that sends or receives
            /// the message; the constructor leaves it at the default, which is sent.
            /// </summary>
            sent,
            received,
            error
        }

        /// <summary>
        /// the types of the messages
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// The numeric value of each member follows its position, so inserting or reordering
            /// members changes the number of every later member.
            /// </summary>
            error,
            refreshBiquadOfInput,
            refreshBiquadOfOutput,
            changeLevelOfOutput,
            changeLevelOfOutputAmp,
            changeLevelOfInput,
            changeDelayOfOutput,
            changeDelayOfInput,
            changeMuteOfOutput,
            changeMuteOfInput,
            changeGroupDelayOfOutput,
            changePhaseOfOutput,
            changePhaseOfInput,
            changeFIROfOutput,
            changeSignalGeneratorMode,
            changeSignalGeneratorMute,
            changeSignalGeneratorParameter,
            changeLevelOfSignalGenerator,
            changeRoutingMatrix,
            changeOutputOfSignalGenerator,
            changeFIROfInput,
            firmwareUpdate,
            firmwareUpdateNumBytes,
            successfullyRegistered,
            savePresetPermanently,
            loadPreset,
            savePresetMeta,
            requestPresetMeta,
            requestPreset,
            savePreset,
            changeNameOfCurrentPreset,
            requestFIRSectorOfInput,
            requestFIRSectorOfOutput,
            requestDeviceInfos,
            changeDeviceInfos,
            saveFirmwareMicrocontroller,
            updateFirmwareMicrocontroller,
            firmwareUpdateFinished,
            changePeakLimiterCurveOfOutput,
            changeRMSLimiterCurveOfOutput,
            changePeakLimiterParametersOfOutput,
            changeRMSLimiterParametersOfOutput,
            changePeakLimiterCurveOfInput,
            changeRMSLimiterCurveOfInput,
            changePeakLimiterParametersOfInput,
            changeRMSLimiterParametersOfInput,
            controlLEDTimer,
            requestFIRSector,
            changeFIR,
            changeFIRTemp,
            changeFallbackThresholdOfInput,
            controlMaintenanceMode,
            rebootDevice,
            changeDeviceName,
            changeFullNetworkSettings,
            requestNetworkSettings,
            setStandbyMode,
            requestStandbyModeSettings,
            requestGPIOModeSettings,
            setGPIOMode,
            manualMessage,
            setAutoPowerOnMode,
            requestAutoPowerOnModeSettings,
            requestPresetInfo,
            changeTwoOhmMode,
            changeClipLimiterCurveOfOutput,
            changeMACSettings,
            changePartialNetworkSettings,
            setPresetNumber
           
        }

        /// <summary>
        /// Backing fields for Status (MessageStatus)
        /// </summary>
        private MessageStatus status;

        /// <summary>
        /// Backing fields for MsgString (string)
        /// </summary>
        private string msgString;

        /// <summary>
        /// Backing fields for Description (string)
        /// </summary>
        private string description;

        /// <summary>
        /// Backing fields for DateTime (DateTime)
        /// </summary>
        private DateTime dateTime;

        /// <summary>
        /// Backing fields for Parameters of the Message
        /// </summary>
        private object[] parameters;
        /// <summary>
        /// Values carries the payload, such as a linear gain or a normalised frequency, while
        /// Parameters carries addressing such as a mode index; either may be null.
        /// </summary>
        private object[] values;

        /// <summary>
        /// Backing fields for MessageType of the Message
        /// </summary>
        private MessageType type;
        /// <summary>
        /// Number is never set by the constructor and stays zero until assigned.
        /// </summary>
        private int number;

        /// <summary>
        /// Getter / Setter for Status (MessageStatus)
        /// </summary>
        public MessageStatus Status
        {
            get { return this.status; }
            set
            {
                this.status = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Getter / Setter for MsgString (string)
        /// </summary>
        public string MsgString
        {
            get { return this.msgString; }
            set
            {
                this.msgString = value;
                this.OnPropertyChanged("MsgString");
            }
        }

        /// <summary>
        /// Getter / Setter for Description (string)
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Getter / Setter for DataTime (DateTime)
        /// </summary>
        public DateTime DateTime
        {
            get { return this.dateTime; }
            set
            {
                this.dateTime = value;
                this.OnPropertyChanged("DateTime");
            }
        }
        
        /// <summary>
        /// Getter for Parameters
        /// </summary>
        public Object[] Parameters
        {
            get { return parameters; }
            set
            {
                this.parameters = value;
                this.OnPropertyChanged("Parameters");
            }
        }

        /// <summary>
        /// Getter for values of the Message
        /// </summary>
        public object[] Values
        {
            get { return values; }
            set
            {
                this.values = value;
                this.OnPropertyChanged("Values");
            }
        }

        /// <summary>
        /// Getter for number of the message
        /// </summary>
        public int Number
        {
            get { return number; }
            set
            {
                this.number = value;
                this.OnPropertyChanged("Number");
            }
        }
        /// <summary>
        /// Getter for Type of the message
        /// </summary>
        public MessageType Type
        {
            get { return type; }
            set
            {
                this.type = value;
                this.OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Constructor, set DateTime to now, Type and Parameters as given, with no Values
        /// </summary>
        public Message(MessageType type, params object[] parameters) : this(type, parameters, new object[] { })
        {
        }

        /// <summary>
        /// Constructor, set DateTime to now, Parameters, Values and Type as given
        /// </summary>
        public Message(MessageType type, object[] parameters, object[] values)
        {
            // The timestamp uses local time when the message object is created, not when it is
            // sent.
            this.dateTime = DateTime.Now;
            // Both arrays are stored by reference, so a caller that changes them afterwards
            // changes the message too.
            this.parameters = parameters;
            this.values = values;
            this.type = type;
            // An error is logged without CreateMessageString, so it carries its text from the
            // start, as CreateMessageString would set it.
            if (type == MessageType.error)
                this.msgString = this.description = (string)parameters[0];
        }

        #region PropertyChanged
        /// <summary>
        /// Event PropertyChanged
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method OnPropertyChanged
        /// Every property that can be changed and the user later can see this, must call this method
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null check would prevent a race with a
            // handler removed on another thread.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
