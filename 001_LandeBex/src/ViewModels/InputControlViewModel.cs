using System.ComponentModel;
using LandeBex.Commands;
using LandeBex.Models;

namespace LandeBex.ViewModels
{
	/// <summary>
	/// Combines input tab layout with it's corresponding properties like gain signal, latency,etc.
	/// By adjusting these properties, real device will be changed automatically, without any manual refresh of UI.
	/// </summary>
	public class InputControlViewModel : INotifyPropertyChanged
	{
		private Input input;
		public Input Input
		{
			get { return input; }
			set { input = value; OnPropertyChanged("Input"); }
		}

		private Device currentDevice;
		public Device CurrentDevice
		{
			get { return currentDevice; }
			set { currentDevice = value; OnPropertyChanged("CurrentDevice"); }
		}

		public bool Dante
		{
			// This reads through currentDevice with no null check, so binding it requires a device
			// with a DataSheet.
			get { return currentDevice.DataSheet.Dante;}
		}

		#region Commands

		public ShowLimiterCommand ShowLimiterCommand { get; private set; }
		public ShowInputEqualizerCommand ShowInputEqualizerCommand { get; private set; }
		public ResetInputCommand ResetInputCommand { get; private set;}
		public LoadInputCommand LoadInputCommand { get; private set; }
		public SaveInputCommand SaveInputCommand { get; private set;}
		public ActivateOnlyOneInputPlotCommand ActivateOnlyOneInputPlotCommand { get; private set; }
		#endregion

		public MainViewModel MainViewModel { get; }

		public InputControlViewModel(Input input, MainViewModel mainViewModel)
		{
			this.input = input;
			MainViewModel = mainViewModel;
			// The device is taken once from the main view model at construction time. Later
			// changes to MainViewModel.CurrentDevice are not reflected in CurrentDevice.
			currentDevice = mainViewModel.CurrentDevice;

			ResetInputCommand = new ResetInputCommand(input, this);
			SaveInputCommand = new SaveInputCommand(input, this);
			LoadInputCommand = new LoadInputCommand(input, this);
			ShowInputEqualizerCommand = new ShowInputEqualizerCommand(input, mainViewModel);
			ShowLimiterCommand = new ShowLimiterCommand(input, mainViewModel);
			ActivateOnlyOneInputPlotCommand = new ActivateOnlyOneInputPlotCommand(input);
			// The subscription is never removed, so the input keeps this view model alive for as
			// long as the input lives.
			input.PropertyChanged += new PropertyChangedEventHandler(input_PropertyChanged);
		}

		void input_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only plot activation and level changes redraw the input plot. Other input properties
			// leave it as it is.
			if (e.PropertyName == "PlotActivated" || e.PropertyName == "Level")
			{
				// The redraw goes through MainViewModel.CurrentDevice rather than the device
				// captured in currentDevice.
				MainViewModel.CurrentDevice.UpdateInputPlot();
			}
		}
		
		#region INotifyPropertyChanged Member
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		/// <summary>
		/// Gets the maximal input latency depending on the device type.
		/// </summary>
		public double MaximalDelay
		{
			// This goes through the input's parent datasheet, not through CurrentDevice.
			get { return Input.Parent.getDatasheet().MaximalDelay; }
		}
	}
}
