/*
 * Binds one generator output switch to the view. Setting Val raises PropertyChanged for "Val",
 * then sends a changeOutputOfSignalGenerator message through the device, with the output number as
 * argument and the new state as value.
 */
using LandeBex.Models;
using System;
using System.ComponentModel;

namespace LandeBex.Misc {
    /// <summary>
    /// One output switch of the signal generator: whether the generator plays on output
    /// outputNumber of the device. The sibling of BooleanWrapper.
    /// </summary>
    [Serializable]
    public class BooleanSignalGeneratorWrapper : INotifyPropertyChanged {
        public BooleanSignalGeneratorWrapper(bool val, MultiDevice device, int outputNumber) {
            this.val=val;
            this.device=device;
            this.outputNumber=outputNumber;
        }

        private bool val;
        private int outputNumber;
        private MultiDevice device;

        /// <summary>
        /// The event is left out of serialization, so subscribed handlers are not stored with the
        /// object and the event is null after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Val {
            get {
                return val;
            }
            set {
                val=value;
                // The message is sent on every assignment, even when the value is unchanged.
                OnPropertyChanged("Val");
                Message msg = new Message(Message.MessageType.changeOutputOfSignalGenerator,new object[] { outputNumber },new object[] { val });
                device.sendMessage(msg);
            }
        }

        protected void OnPropertyChanged(string propertyName) {
            var handler = PropertyChanged;
            if(handler!=null) {
                handler(this,new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
