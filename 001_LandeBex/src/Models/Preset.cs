using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Abstract class <c>Preset</c> containing common stuff of all preset classes.
    /// </summary>
    public abstract class Preset : INotifyPropertyChanged
    {
        /// <summary>
        /// Number of this preset in the underyling device as it is displayed in the graphic user interface as well as the OxyPlot legends.
        /// </summary>
        protected int number;
        /// <summary>
        /// The name of this preset: a user-generated string.
        /// </summary>
        protected string name;
        /// <summary>
        /// A note containing user information.
        /// </summary>
        protected string note;
        /// <summary>
        /// The date and time when this preset was last changed. Stored in the document (see <c>LandeBex.DataProvider.Document</c>) when saving it.
        /// </summary>
        protected DateTime modificationDate;
        /// <summary>
        /// The underlying device of which this preset is a part.
        /// </summary>
        protected Device parent;

        /// <summary>
        /// The number of this preset in the underlying device as it is displayed in the graphic user interface as well as the OxyPlot legends.
        /// </summary>
        public int Number
        {
            get { return number; }
            set
            {
                number = value;
                OnPropertyChanged("Number");
            }
        }

        /// <summary>
        /// Name of the preset, e.g. "Speech", "Music", "Party", ...
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A note which appears when the preset is selected.
        /// </summary>
        public string Note
        {
            get { return note; }
            set
            {
                note = value;
                OnPropertyChanged("Note");
            }
        }

        /// <summary>
        /// Outputs of this Preset
        /// </summary>
        protected ObservableCollection<Output> outputs = new ObservableCollection<Output>();
        /// <summary>
        /// ObservableCollection of the outputs of this preset, which can be bound to DataGrids etc.
        /// </summary>
        public ObservableCollection<Output> Outputs
        {
            get { return outputs; }
            set
            {
                outputs = value;
                OnPropertyChanged("Outputs");
            }
        }

        /// <summary>
        /// ObservableCollection of the inputs of this preset for bindings.
        /// </summary>
        protected ObservableCollection<Input> inputs;
        /// <summary>
        /// ObservableCollection of the inputs of this preset for bindings, e.g. DataGrids.
        /// </summary>
        public ObservableCollection<Input> Inputs
        {
            get { return inputs; }
            set
            {
                inputs = value;
                OnPropertyChanged("Inputs");
            }
        }

        /// <summary>
        /// The date and time when this preset was last changed.
        /// </summary>
        public DateTime ModificationDate
        {
            get
            {
                return modificationDate;
            }
            set
            {
                modificationDate = value;
                OnPropertyChanged("ModificationDate");
                // The device is notified whenever the date changes, including during loading.
                parent.updateConnectionStatus(modificationDate);
            }
        }

        /// <summary>
        /// The underlying device of which this preset is a part.
        /// </summary>
        public Device Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Preset()
        {
            // Any property change of this preset, except the date itself, refreshes the
            // modification date.
            this.PropertyChanged += Preset_PropertyChanged;
        }

        /// <summary>
        /// Sets the modification date to now if the parent device allows refreshing it.
        /// </summary>
        public void RefreshModificationDate()
        {
            // The parent device must be set before any property changes, because the subscription
            // in the constructor reads it.
            if (parent.RefreshModificationDateActivated)
            {
                ModificationDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Event listener for this preset, updates the Modification Date except if the event was triggered by such an update.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">PropertyChangedEventArgs instance.</param>
        private void Preset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Excluding ModificationDate keeps the date update from raising itself again without
            // end.
            if (e.PropertyName != "ModificationDate") RefreshModificationDate();
        }

        /// <summary>
        /// Property event handler for data bindings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event invokation for INotifyPropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
