using System;
using System.ComponentModel;
using LandeBex.Models;
using LandeBex.Utilities;

namespace LandeBex.ViewModels
{
	/// <summary>
	/// Presents a progress for an operation which is in progress.
	/// </summary>
	public class ProgressViewModel : INotifyPropertyChanged, IViewModel
	{
		private Device device;
		public Device Device
		{
			get { return device;}
			set { device = value; OnPropertyChanged("Device"); }
		}
		private int progress;
		public int Progress
		{
			get { return progress;}
			set { progress = value; OnPropertyChanged("Progress"); }
		}
		private bool isIndeterminate;

		public bool IsIndeterminate
		{
			get { return isIndeterminate;}
			set { isIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
		}
		private string title;
		public string Title
		{
			get { return title;}
			set { title = value; OnPropertyChanged("Title"); }
		}
		private string text;
		public string Text
		{
			get { return text;}
			set { text = value; OnPropertyChanged("Text"); }
		}

		public Action CloseAction { get; set; }
		public MainViewModel MainViewModel { get; private set; }

		public ProgressViewModel(Device device, int type, MainViewModel mainViewModel)
		{
			// Fields are assigned directly in the constructor, so no PropertyChanged events fire
			// during construction.
			this.device = device;
			MainViewModel = mainViewModel;

			// Type selects the title and message pair. Any value outside 0 to 10 leaves Title and
			// Text null.
			switch (type)
			{
				case 0:
					title = Properties.Resources.DspFirmwareUpdate;
					text = Properties.Resources.DspFirmwareUpdateInProgress;
					break;
				case 1:
					title = Properties.Resources.uCFirmwareUpdate;
					text = Properties.Resources.uCFirmwareUpdateInProgress;
					break;
				// Types 2 and 6 share the same in-progress text and differ only in their title.
				case 2:
					title = Properties.Resources.LoadUserPresets;
					text = Properties.Resources.LoadDeviceInProgress;
					break;
				case 3:
					title = Properties.Resources.SynchronizeDevice;
					text = Properties.Resources.SynchronizeDeviceInProgress;
					break;
				case 4:
					title = Properties.Resources.ResetDevice;
					text = Properties.Resources.ResetDeviceInProgress;
					break;
				case 5:
					title = Properties.Resources.WaitForDevice;
					text = Properties.Resources.WaitForDeviceInProgress;
					break;
				case 6:
					title = Properties.Resources.LoadFactoryPresets;
					text = Properties.Resources.LoadDeviceInProgress;
					break;
				case 7:
					title = Properties.Resources.NewDeviceFound;
					// Only this case reads from the device. Device, its DataSheet and its
					// Communicator must all be non-null when type is 7.
					text = Properties.Resources.NewDeviceWasFound + "\n" + device.Name + "\n Model: " + device.DataSheet.DeviceType + ", SN: " + device.ID + " (" + device.Communicator.GetMetaInformation() + ")" + "\n" + Properties.Resources.SynchronizeDeviceInProgress;
					break;
				case 8:
					title = Properties.Resources.Loading;
					text = Properties.Resources.LoadingSettings + "...";
					break;
				case 9:
					title = Properties.Resources.Storing;
					text = Properties.Resources.StoringSettings + "...";
					break;
				case 10:
					title = Properties.Resources.Searching;
					text = Properties.Resources.SearchingForDevices + "...";
					break;
				default:
					break;
			}
		}
		#region INotifyPropertyChanged Member
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
