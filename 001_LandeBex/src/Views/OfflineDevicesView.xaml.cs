/*
 * Lets the user choose a data sheet and adds a demo device of the matching kind to the setup
 * without registering a communicator. The list holds every data sheet for beam device operators
 * and only non-beam sheets for everyone else. On confirm, the device is built on the UI thread,
 * added to Setup.Devices, the device view is refreshed and the window closes.
 */
using LandeBex.Models;
using LandeBex.Misc;
using LandeBex.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;

namespace LandeBex.Views {
    /// <summary>
    /// Interaction logic for OfflineDevicesView.xaml
    /// </summary>
    public partial class OfflineDevicesView : Window, INotifyPropertyChanged {
        private MainViewModel mainViewModel;

        private DataSheet selectedDataSheet;
        private ObservableCollection<DataSheet> dataSheets;

        public OfflineDevicesView(MainViewModel mainViewModel) {
            InitializeComponent();
            DataContext = this;

            this.mainViewModel = mainViewModel;
            if (mainViewModel.BeamDeviceOperator == true) {
                // Both branches build a new collection from the sheets, so changes to this list do
                // not touch mainViewModel.DataSheets.
                DataSheets = new ObservableCollection<DataSheet>(mainViewModel.DataSheets);
            } else {
                DataSheets = new ObservableCollection<DataSheet>(
                    mainViewModel.DataSheets.Where(dat => (dat is BeamDataSheet) == false).ToList()
                );
            }

            // The first sheet is preselected. With an empty list the selection stays null and the
            // button does nothing.
            if(DataSheets.Count > 0) {
                SelectedDataSheet = DataSheets[0];
            }
        }

        public DataSheet SelectedDataSheet {
            get { return selectedDataSheet; }
            set {
                selectedDataSheet = value;
                OnPropertyChanged("SelectedDataSheet");
            }
        }

        public ObservableCollection<DataSheet> DataSheets {
            get { return dataSheets; }
            set {
                dataSheets = value;
                OnPropertyChanged("DataSheets");
            }
        }

        /// <summary>
        /// async void event handler. After the await it resumes on the UI thread, so adding to
        /// Setup.Devices and updating the view run there.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e) {
            if(selectedDataSheet == null) {
                return;
            }

            // The sheet's DeviceType becomes the new device's name.
            string deviceType = selectedDataSheet.DeviceType;
            Device device = null;
            //create device internally without registering communicator
            using (WaitCursor waitCursor = new WaitCursor())
            await Task.Run(() => {
                this.Dispatcher.Invoke(() => {
                    // A MultiDataSheet yields a MultiDevice. Every other sheet, beam or not,
                    // yields a BeamDevice, whose split points are updated before its outputs.
                    if (selectedDataSheet is MultiDataSheet) {
                        device = new MultiDevice(name: deviceType, mainViewModel: mainViewModel) { IsDemo = true };
                    } else {
                        device = new BeamDevice(name: deviceType, mainViewModel: mainViewModel) { IsDemo = true };
                        (device as BeamDevice).CurrentPreset.BeamParameters.updateBeamSplitPoints();
                        (device as BeamDevice).CurrentPreset.BeamParameters.updateBeamOutputs();
                    }
                });
            });

            mainViewModel.Setup.Devices.Add(device);

            // Called after the add so the device view includes the new demo device.
            mainViewModel.updateDevicesCV();

            Close();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
