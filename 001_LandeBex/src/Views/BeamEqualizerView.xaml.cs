/*
 * Window that edits one BeamEqualizer through a BeamEqualizerViewModel, which also gets the shared
 * MainViewModel.
 */
using System.Windows;
using System.Windows.Controls;

using LandeBex.Models;
using OxyPlot;
using OxyPlot.Series;
using LandeBex.ViewModels;

namespace LandeBex.Views
{
    /// <summary>
    /// Interaction logic for BeamEqualizerView.xaml
    /// </summary>
    public partial class BeamEqualizerView : Window
    {
        public BeamEqualizerView(BeamEqualizer beamEqualizer, MainViewModel mainViewModel)
        {
            InitializeComponent();
            DataContext = new BeamEqualizerViewModel(beamEqualizer, mainViewModel);
        }
    }
}
