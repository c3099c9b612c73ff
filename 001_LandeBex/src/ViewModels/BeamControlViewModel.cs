using System.ComponentModel;
using LandeBex.Commands;
using LandeBex.Models;
using LandeBex.Utilities;

namespace LandeBex.ViewModels
{
	/// <summary>
	/// Combines beamtab layout with it's corresponding properties from its equalizer like highpass frequency, etc.
	/// By adjusting these properties, equalizer in backend will be changed automatically, without any manual refresh of UI.
	/// </summary>
	public class BeamControlViewModel : INotifyPropertyChanged
	{
		#region Variables

		#region Commands

		public ShowBeamEqualizerCommand ShowBeamEqualizerCommand { get; private set; }

		#endregion
		private Beam beam;

		public Beam Beam
		{
			get { return beam;}
			set { beam = value; OnPropertyChanged("Beam"); }
		}
		#endregion

		#region Properties
		public MainViewModel MainViewModel { get; private set; }
		#endregion

		public BeamControlViewModel(Beam beam, MainViewModel mainViewModel)
		{
			// The constructor sets the field directly, so no Beam change notification is raised
			// before any view has subscribed.
			this.beam = beam;
			MainViewModel = mainViewModel;

			// The command receives the Beam passed in here. A later assignment to the Beam
			// property does not reach it.
			ShowBeamEqualizerCommand = new ShowBeamEqualizerCommand(beam, this);
		}

		
		#region INotifyPropertyChanged Member
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

	}
}
