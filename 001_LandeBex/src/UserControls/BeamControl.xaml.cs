/*
 * Shows one beam: after the XAML loads, a BeamControlViewModel built from the beam and the main
 * view model becomes the DataContext that its bindings read.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.UserControls
{
    /// <summary>
    /// Interaction logic for BeamControl.xaml
    /// </summary>
    public partial class BeamControl : UserControl
    {
        Beam beam;
        public BeamControl(Beam beam, MainViewModel mainViewModel)
        {
            InitializeComponent();
            this.beam = beam;
            this.DataContext = new BeamControlViewModel(beam, mainViewModel);
        }
    }
}
