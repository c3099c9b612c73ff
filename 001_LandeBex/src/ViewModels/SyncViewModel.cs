using System;
using System.ComponentModel;
using LandeBex.Commands;
using LandeBex.Models;
using LandeBex.Utilities;

namespace LandeBex.ViewModels
{
	/// <summary>
	/// This viewmodel represents a device synchronizer window and passes corresponding bound properties from backend to UI.
	/// </summary>
	public class SyncViewModel : INotifyPropertyChanged, IViewModel
	{
		#region Commands
		///<summary>
		///Overwrites the settings of an existing device manually
		///</summary>
		public OverwriteDeviceCommand OverwriteDeviceCommand { get; private set; }
		
		///<summary>
		///Synchronizes the settings of a newly found device automatically
		///</summary>
		public SynchronizeCommand SynchronizeCommand { get; private set; }

		#endregion

		#region Variables
		private Device device;
		/// <summary>
		/// The device that needs to be synchronized
		/// </summary>
		public Device Device
		{
			get { return device;}
			set { device = value; OnPropertyChanged("Device"); }
		}
		private int progress;
		/// <summary>
		/// The progress of the synchronization process
		/// </summary>
		public int Progress
		{
			get { return progress;}
			set { progress = value; OnPropertyChanged("Progress"); }
		}
		#endregion
		
		/// <summary>
		/// Anonymous function that closes the synchronization window
		/// </summary>
		public Action CloseAction { get; set; }
		public MainViewModel MainViewModel { get; private set; }

		public SyncViewModel(Device device, MainViewModel mainViewModel)
		{
			this.device = device;
			MainViewModel = mainViewModel;
			// Both commands are bound to the device given here. Replacing the Device property
			// later does not rebind them.
			OverwriteDeviceCommand = new OverwriteDeviceCommand(device, this);
			SynchronizeCommand = new SynchronizeCommand(device, this);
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
