using System;
using System.Numerics;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Directivity, sensitivity and frequency bins of a loudspeaker as plain properties that raise
    /// change notifications.
    /// </summary>
    public class LoudspeakerCharacteristics
    {
        /// <summary>
        /// Two-dimensional complex table; the code here does not fix the meaning of its axes or
        /// check it against FrequencyBins.
        /// </summary>
        private Complex[,] directivity;
        public Complex[,] Directivity
        {
            get { return directivity; }
            set
            {
                directivity = value;
                OnPropertyChanged("Directivity");
            }
        }
        private Complex[] sensitivity;
        public Complex[] Sensitivity
        {
            get { return sensitivity; }
            set
            {
                sensitivity = value;
                OnPropertyChanged("Sensitivity");
            }
        }
        private double[] frequencyBins;
        public double[] FrequencyBins
        {
            get { return frequencyBins; }
            set
            {
                frequencyBins = value;
                OnPropertyChanged("FrequencyBins");
            }
        }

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
