using System;
using System.Xml.Serialization;
using LandeBex.Attributes;

namespace LandeBex.Models
{
    /// <summary>
    /// DataSheet specifically for Multi devices.
    /// </summary>
    [Serializable]
    public class MultiDataSheet : DataSheet
    {
        /// <summary>
        /// The number of inputs this Multi device has.
        /// </summary>
        private int numberOfInputs;
        /// <summary>
        /// Multi outputs label.
        /// </summary>
        private string outputsText;

        /// <summary>
        /// The number of inputs this Multi device has.
        /// </summary>
        [DisplayNameLocalized("NumberOfInputs")]
        [CategoryLocalized("SystemParameters")]
        public int NumberOfInputs
        {
            get { return this.numberOfInputs; }
            // No range check; any integer is stored and notified.
            set { this.numberOfInputs = value; this.OnPropertyChanged("NumberOfInputs"); }
        }

        /// <summary>
        /// Multi outputs label.
        /// </summary>
        [DisplayNameLocalized("OutputsText")]
        [CategoryLocalized("SystemParameters")]
        public string OutputsText
        {
            get { return this.outputsText; }
            // Null is accepted and passed on to the bindings unchanged.
            set { this.outputsText = value; this.OnPropertyChanged("OutputsText"); }
        }

        /// <summary>
        /// Default parameterless constructor.
        /// </summary>
        public MultiDataSheet() : base() { }
    }
}
