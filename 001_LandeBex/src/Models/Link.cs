using System;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Only a property-change notifier for now; it has no state of its own.
    /// </summary>
    [Serializable]
    public class Link : INotifyPropertyChanged
    {
        public Link()
        {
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
