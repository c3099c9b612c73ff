using LandeBex.Commands;
using LandeBex.Models;
using LandeBex.Properties;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LandeBex.ViewModels
{
    /// <summary>
    /// View model for one beam equalizer. It exposes the IIR and FIR filter lists, hides protected
    /// filters unless admin mode is on, and keeps two plots (magnitude and phase) in step with the
    /// equalizer's transfer function points.
    /// </summary>
    public class BeamEqualizerViewModel : INotifyPropertyChanged
    {
        private PlotModel plotModelMagnitude;
        private PlotModel plotModelPhase;

        public PlotModel PlotModelMagnitude
        {
            get => plotModelMagnitude;
            set
            {
                plotModelMagnitude = value;
                OnPropertyChanged("PlotModelMagnitude");
            }
        }

        public PlotModel PlotModelPhase
        {
            get => plotModelPhase;
            set
            {
                plotModelPhase = value;
                OnPropertyChanged("PlotModelPhase");
            }
        }
        /// <summary>
        /// Response of the selected filter alone. It is hidden while no filter is selected.
        /// </summary>
        public LineSeries CurrentMagnitudeSeries { get; set; }

        /// <summary>
        /// Drawn as a filled area. Its first and last points are pinned to -50 so the fill closes
        /// below the visible -30 floor of the magnitude axis.
        /// </summary>
        public AreaSeries TotalMagnitudeSeries { get; set; }

        /// <summary>
        /// Preview series for FIR filters. They are shown only while the stored FIR response is
        /// marked inconsistent after a change to the FIR list.
        /// </summary>
        public LineSeries FirMetaMagnitudeSeries { get; set; }
        public LineSeries FirMetaPhaseSeries { get; set; }


        private LineSeries totalPhaseSeries;
        private LineSeries currentPhaseSeries;
        private LineSeries firPhaseSeries;


        private BeamEqualizer beamEqualizer;
        private ObservableCollection<DataGridColumn> listViewIIRFiltersColumnCollection;
        private int selectedIndexIIR;
        private int selectedIndexFIR;

        private ICollectionView iirFilters;
        private ICollectionView firFilters;
        private BeamFilter selectedFilter;

        public BeamEqualizer BeamEqualizer
        {
            get => beamEqualizer;
            set
            {
                beamEqualizer = value;
                OnPropertyChanged("BeamEqualizer");
            }
        }
        public MainViewModel MainViewModel { get; }

        LogarithmicAxis frequencyAxis = new LogarithmicAxis();
        LinearAxis magnitudeAxis = new LinearAxis();

        LogarithmicAxis frequencyAxis2 = new LogarithmicAxis();
        LinearAxis phaseAxis = new LinearAxis();

        /// <summary>
        /// Order matters here. The series must exist and be filled with points before the
        /// PropertyChanged subscription can trigger UpdatePlot, and before UpdatePlot overwrites
        /// points by index.
        /// </summary>
        public BeamEqualizerViewModel(BeamEqualizer beamEqualizer, MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            this.beamEqualizer = beamEqualizer;

            updateIIRBeamFiltersList();
            updateFIRBeamFiltersList();

            AddIIRBeamFilterCommand = new AddIIRBeamFilterCommand(this);
            AddFIRBeamFilterCommand = new AddFIRBeamFilterCommand(this);
            DeleteIIRBeamFilterCommand = new DeleteIIRBeamFilterCommand(this);
            DeleteFIRBeamFilterCommand = new DeleteFIRBeamFilterCommand(this);

            LoadBeamEqualizerCommand = new LoadBeamEqualizerCommand(this.beamEqualizer, this);
            SaveBeamEqualizerCommand = new SaveBeamEqualizerCommand(this.beamEqualizer, this);
            ResetBeamEqualizerCommand = new ResetBeamEqualizerCommand(this);

            ShowBeamFIRFrequencyResponseCommand = new ShowBeamFIRFrequencyResponseCommand(this);
            ProtectAllBeamFiltersCommand = new ProtectAllBeamFiltersCommand(this);
            BypassBeamIIRCommand = new BypassBeamIIRCommand(this);
            BypassBeamFIRCommand = new BypassBeamFIRCommand(this);


            plotModelMagnitude = new PlotModel
            {
                Background = OxyColors.Transparent,
                PlotAreaBackground = OxyColors.Transparent
            };

            // Minimum and AbsoluteMinimum are set to the same values, and zoom is disabled, so the
            // user cannot pan away from the -30..15 range.
            magnitudeAxis.Minimum = -30;
            magnitudeAxis.Maximum = 15;
            magnitudeAxis.AbsoluteMinimum = -30;
            magnitudeAxis.AbsoluteMaximum = 15;
            magnitudeAxis.Title = Resources.MagnitudeWithUnit;
            magnitudeAxis.Position = AxisPosition.Left;
            magnitudeAxis.MajorGridlineStyle = LineStyle.Solid;
            magnitudeAxis.MajorStep = 10;
            magnitudeAxis.MinorGridlineStyle = LineStyle.Solid;
            magnitudeAxis.MinorStep = 2;
            magnitudeAxis.IsZoomEnabled = false;
            frequencyAxis.Minimum = mainViewModel.FrequencyLowerBoundary;
            frequencyAxis.Maximum = mainViewModel.FrequencyUpperBoundary;
            frequencyAxis.AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary;
            frequencyAxis.AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary;
            frequencyAxis.Title = Resources.FrequencyWithUnit;
            frequencyAxis.Position = AxisPosition.Bottom;
            frequencyAxis.MajorGridlineStyle = LineStyle.Solid;
            frequencyAxis.MajorStep = 10;
            frequencyAxis.MinorGridlineStyle = LineStyle.Solid;
            frequencyAxis.MinorStep = 1;
            frequencyAxis.IsZoomEnabled = false;
            plotModelMagnitude.Axes.Add(frequencyAxis);
            plotModelMagnitude.Axes.Add(magnitudeAxis);

            TotalMagnitudeSeries = new AreaSeries
            {
                Color = OxyColors.Green
            };

            plotModelMagnitude.Series.Add(TotalMagnitudeSeries);

            CurrentMagnitudeSeries = new LineSeries
            {
                Color = OxyColors.White
            };
            plotModelMagnitude.Series.Add(CurrentMagnitudeSeries);

            FirMetaMagnitudeSeries = new LineSeries
            {
                Color = OxyColors.LightGray
            };
            plotModelMagnitude.Series.Add(FirMetaMagnitudeSeries);

            plotModelPhase = new PlotModel
            {
                Background = OxyColors.Transparent,
                PlotAreaBackground = OxyColors.Transparent,
                TextColor = OxyColors.White,
                PlotAreaBorderColor = OxyColors.White
            };

            phaseAxis.Minimum = -180;
            phaseAxis.Maximum = 180;
            phaseAxis.AbsoluteMinimum = -180;
            phaseAxis.AbsoluteMaximum = 180;
            phaseAxis.Title = Resources.PhaseWithUnit;
            phaseAxis.Position = AxisPosition.Left;
            phaseAxis.MajorGridlineColor = OxyColors.LightGray;
            phaseAxis.MajorGridlineStyle = LineStyle.Solid;
            phaseAxis.MajorStep = 90;
            phaseAxis.MinorGridlineColor = OxyColors.Gray;
            phaseAxis.MinorGridlineStyle = LineStyle.Solid;
            phaseAxis.MinorStep = 45;
            phaseAxis.TicklineColor = OxyColors.White;
            phaseAxis.IsZoomEnabled = false;

            frequencyAxis2.Minimum = mainViewModel.FrequencyLowerBoundary;
            frequencyAxis2.Maximum = mainViewModel.FrequencyUpperBoundary;
            frequencyAxis2.AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary;
            frequencyAxis2.AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary;
            frequencyAxis2.Title = Resources.FrequencyWithUnit;
            frequencyAxis2.Position = AxisPosition.Bottom;
            frequencyAxis2.MajorGridlineColor = OxyColors.LightGray;
            frequencyAxis2.MajorGridlineStyle = LineStyle.Solid;
            frequencyAxis2.MajorStep = 10;
            frequencyAxis2.MinorGridlineColor = OxyColors.Gray;
            frequencyAxis2.MinorGridlineStyle = LineStyle.Solid;
            frequencyAxis2.MinorStep = 1;
            frequencyAxis2.TicklineColor = OxyColors.White;
            frequencyAxis2.IsZoomEnabled = false;

            plotModelPhase.Axes.Add(frequencyAxis2);
            plotModelPhase.Axes.Add(phaseAxis);

            totalPhaseSeries = new LineSeries
            {
                Color = OxyColors.Green
            };

            plotModelPhase.Series.Add(totalPhaseSeries);

            currentPhaseSeries = new LineSeries
            {
                Color = OxyColors.White
            };
            plotModelPhase.Series.Add(currentPhaseSeries);


            firPhaseSeries = new LineSeries
            {
                Color = OxyColors.LightGray
            };
            plotModelPhase.Series.Add(firPhaseSeries);

            FirMetaPhaseSeries = new LineSeries
            {
                Color = OxyColors.LightGray
            };
            plotModelPhase.Series.Add(FirMetaPhaseSeries);

            // Subscribed only after every series exists, because the handler calls UpdatePlot,
            // which reads all of them.
            this.beamEqualizer.PropertyChanged += beamEqualizer_PropertyChanged;

            // Leading closing point for the area fill. Together with the trailing point added
            // after the loop, the area series holds one more point at each end than the other
            // series.
            TotalMagnitudeSeries.Points.Add(new DataPoint(0, -50));

            // Geometric frequency steps: each point is the previous one times FrequencyResolution.
            // For example, a lower boundary of 20 with a resolution of 1.01 gives 20, 20.2,
            // 20.402, and so on. A resolution of 1 or less would never end the loop.
            for (double i = mainViewModel.FrequencyLowerBoundary; i <= mainViewModel.FrequencyUpperBoundary; i *= mainViewModel.FrequencyResolution)
            {
                CurrentMagnitudeSeries.Points.Add(new DataPoint(i, 0));
                TotalMagnitudeSeries.Points.Add(new DataPoint(i, 0));

                currentPhaseSeries.Points.Add(new DataPoint(i, 0));
                totalPhaseSeries.Points.Add(new DataPoint(i, 0));

                FirMetaMagnitudeSeries.Points.Add(new DataPoint(i, 0));
                FirMetaPhaseSeries.Points.Add(new DataPoint(i, 0));

                firPhaseSeries.Points.Add(new DataPoint(i, 0));
            }

            // Two trailing points close the area polygon back to its start. UpdatePlot later
            // overwrites index FrequencyBinCount with the upper boundary, so the loop is assumed
            // to produce exactly FrequencyBinCount points.
            TotalMagnitudeSeries.Points.Add(new DataPoint(50000, -50));
            TotalMagnitudeSeries.Points.Add(new DataPoint(0, -50));

            refreshPlotModelColors();

            UpdatePlot();

        }

        /// <summary>
        /// Copies the current theme's text and grid colours into the plots. Alpha is dropped
        /// because only R, G and B are copied. The resource keys must exist, and their values must
        /// be a SolidColorBrush or a Color, or the casts throw.
        /// </summary>
        public void refreshPlotModelColors()
        {
            var textColor = (SolidColorBrush)Application.Current.Resources["TextBrush"];
            OxyColor oxyTextColor = OxyColor.FromRgb(textColor.Color.R, textColor.Color.G, textColor.Color.B);

            plotModelMagnitude.TextColor = oxyTextColor;
            plotModelMagnitude.PlotAreaBorderColor = oxyTextColor;

            plotModelPhase.TextColor = oxyTextColor;
            plotModelPhase.PlotAreaBorderColor = oxyTextColor;

            magnitudeAxis.TicklineColor = oxyTextColor;
            frequencyAxis.TicklineColor = oxyTextColor;
            phaseAxis.TicklineColor = oxyTextColor;
            frequencyAxis2.TicklineColor = oxyTextColor;

            var majorGridLineColor = (System.Windows.Media.Color)Application.Current.Resources["MajorGridLineColor"];
            OxyColor oxyMajorGridLineColor = OxyColor.FromRgb(majorGridLineColor.R, majorGridLineColor.G, majorGridLineColor.B);

            magnitudeAxis.MajorGridlineColor = oxyMajorGridLineColor;
            frequencyAxis.MajorGridlineColor = oxyMajorGridLineColor;
            phaseAxis.MajorGridlineColor = oxyMajorGridLineColor;
            frequencyAxis2.MajorGridlineColor = oxyMajorGridLineColor;

            var minorGridLineColor = (System.Windows.Media.Color)Application.Current.Resources["MinorGridLineColor"];
            OxyColor oxyMinorGridLineColor = OxyColor.FromRgb(minorGridLineColor.R, minorGridLineColor.G, minorGridLineColor.B);

            magnitudeAxis.MinorGridlineColor = oxyMinorGridLineColor;
            frequencyAxis.MinorGridlineColor = oxyMinorGridLineColor;
            phaseAxis.MinorGridlineColor = oxyMinorGridLineColor;
            frequencyAxis2.MinorGridlineColor = oxyMinorGridLineColor;
        }

        /// <summary>
        /// A change to the FIR list marks the stored FIR response as stale. The light-gray preview
        /// curves are then drawn from the filters themselves until the flag is cleared.
        /// </summary>
        private void beamEqualizer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals("FIRFilters"))
            {
                beamEqualizer.IsFIRPlotInconsistent = true;
            }
            UpdatePlot();
        }

        public ResetBeamEqualizerCommand ResetBeamEqualizerCommand { get; private set; }
        public LoadBeamEqualizerCommand LoadBeamEqualizerCommand { get; private set; }
        public SaveBeamEqualizerCommand SaveBeamEqualizerCommand { get; private set; }

        public AddIIRBeamFilterCommand AddIIRBeamFilterCommand { get; private set; }
        public AddFIRBeamFilterCommand AddFIRBeamFilterCommand { get; private set; }
        public DeleteIIRBeamFilterCommand DeleteIIRBeamFilterCommand { get; private set; }

        public DeleteFIRBeamFilterCommand DeleteFIRBeamFilterCommand { get; private set; }

        public ShowBeamFIRFrequencyResponseCommand ShowBeamFIRFrequencyResponseCommand { get; private set; }

        public ProtectAllBeamFiltersCommand ProtectAllBeamFiltersCommand { get; private set; }

        public BypassBeamFIRCommand BypassBeamFIRCommand { get; private set; }
        public BypassBeamIIRCommand BypassBeamIIRCommand { get; private set; }

        public int SelectedIndexIIR
        {
            get => selectedIndexIIR;
            set
            {
                selectedIndexIIR = value;

                OnPropertyChanged("SelectedIndexIIR");
            }
        }

        public int SelectedIndexFIR
        {
            get => selectedIndexFIR;
            set
            {
                selectedIndexFIR = value;

                OnPropertyChanged("SelectedIndexFIR");
            }
        }

        public ICollectionView IIRFilters
        {
            get => iirFilters;
            set
            {
                iirFilters = value;
                OnPropertyChanged("IIRFilters");
            }
        }

        public ICollectionView FIRFilters
        {
            get => firFilters;
            set
            {
                firFilters = value;
                OnPropertyChanged("FIRFilters");
            }
        }

        /// <summary>
        /// Setting this redraws the plot, so the selected filter's own curve appears or disappears
        /// at once.
        /// </summary>
        public BeamFilter SelectedFilter
        {
            get => selectedFilter;
            set
            {
                selectedFilter = value;
                OnPropertyChanged("SelectedFilter");

                UpdatePlot();
            }
        }

        /// <summary>
        /// The device must be a BeamDevice, or the cast yields null and the first device call
        /// throws. Index i in the callbacks is the frequency bin. It indexes
        /// IirTransferFunctionPoints and FirTransferFunctionPoints, which therefore need at least
        /// FrequencyBinCount entries.
        /// </summary>
        public void UpdatePlot()
        {
            var device = beamEqualizer.Parent.BeamParameters.BeamPreset.getDevice() as BeamDevice;

            CurrentMagnitudeSeries.IsVisible = selectedFilter != null;
            if (CurrentMagnitudeSeries.IsVisible)
            {
                device.UpdateMagnitudeSeries(CurrentMagnitudeSeries, (f, i) => selectedFilter.transferFuncMagnitude(f));
            }

            // Index 0 is the leading closing point of the area. Placing it at the lower boundary
            // instead of 0 Hz keeps it valid on the logarithmic axis.
            TotalMagnitudeSeries.Points[0] = new DataPoint(MainViewModel.FrequencyLowerBoundary, -50);
            // Cascaded filters multiply in magnitude, while in phase they add (see the total phase
            // series below).
            device.UpdateMagnitudeSeries(TotalMagnitudeSeries, (f, i) => beamEqualizer.IirTransferFunctionPoints[i].Magnitude * beamEqualizer.FirTransferFunctionPoints[i].Magnitude);
            TotalMagnitudeSeries.Points[MainViewModel.FrequencyBinCount] = new DataPoint(MainViewModel.FrequencyUpperBoundary, -50);

            // f is recomputed as lower boundary × resolution^i, so bin i matches the i-th
            // frequency generated in the constructor.
            Complex[] firMetaPoints = new Complex[MainViewModel.FrequencyBinCount];
            for (int i = 0; i < MainViewModel.FrequencyBinCount; i++)
            {
                double f = MainViewModel.FrequencyLowerBoundary * Math.Pow(MainViewModel.FrequencyResolution, i);
                // The first Where ignores its argument. When FIR is bypassed or the response is
                // consistent, every filter drops out and the product stays at 1 (0 dB, 0°).
                // Non-admins see protected filters only if they are of the default type, Highpass,
                // BrickLowpass or BrickHighpass.
                firMetaPoints[i] = beamEqualizer.FIRFilters
                    .Where(filter => !beamEqualizer.FIRBypassed && beamEqualizer.IsFIRPlotInconsistent)
                    .Where(filter => filter.Activated)
                    .Where(filter => MainViewModel.AdminMode || !filter.IsProtected || filter.Type == default(Enums.TemplateFilterEnum) || filter.Type == Enums.TemplateFilterEnum.Highpass || filter.Type == Enums.TemplateFilterEnum.BrickLowpass || filter.Type == Enums.TemplateFilterEnum.BrickHighpass)
                    .Select(filter => filter.transferFuncValue(f))
                    .Aggregate(new Complex(1, 0), (x, y) => x * y);
            }
            FirMetaMagnitudeSeries.IsVisible = !beamEqualizer.FIRBypassed &&  beamEqualizer.IsFIRPlotInconsistent;
            if(FirMetaMagnitudeSeries.IsVisible)
            {
                device.UpdateMagnitudeSeries(FirMetaMagnitudeSeries, (f, i) => firMetaPoints[i].Magnitude);
            }
            // The redraw is queued on the UI dispatcher, so UpdatePlot can be called from any
            // thread. Passing false redraws without updating the axes' data ranges.
            Application.Current.Dispatcher.InvokeAsync(() => { plotModelMagnitude.InvalidatePlot(false); });

            currentPhaseSeries.IsVisible = selectedFilter != null;
            if (currentPhaseSeries.IsVisible)
            {
                device.UpdatePhaseSeries(currentPhaseSeries, (f, i) => selectedFilter.transferFuncPhase(f));
            }

            device.UpdatePhaseSeries(totalPhaseSeries, (f, i) => beamEqualizer.IirTransferFunctionPoints[i].Phase + beamEqualizer.FirTransferFunctionPoints[i].Phase);

            FirMetaPhaseSeries.IsVisible = !beamEqualizer.FIRBypassed && beamEqualizer.IsFIRPlotInconsistent;
            if (FirMetaPhaseSeries.IsVisible)
            {
                device.UpdatePhaseSeries(FirMetaPhaseSeries, (f, i) => firMetaPoints[i].Phase);
            }
            Application.Current.Dispatcher.InvokeAsync(() => { plotModelPhase.InvalidatePlot(false); });
        }
        public string Title
        {
            get { return Resources.BeamEqualizer + " " + beamEqualizer.Parent.Number; }
        }

        /// <summary>
        /// Admins get the live default view of the model collection. Everyone else gets a snapshot
        /// copy without protected filters, so later changes to the model do not show up until this
        /// method runs again.
        /// </summary>
        public void updateIIRBeamFiltersList()
        {
            IIRFilters = CollectionViewSource.GetDefaultView(beamEqualizer.IIRFilters);
            if (!MainViewModel.AdminMode)
            {
                IIRFilters = CollectionViewSource.GetDefaultView(new ObservableCollection < BeamFilter >(beamEqualizer.IIRFilters.Where(f=>!f.IsProtected)));
            }
        }

        public void updateFIRBeamFiltersList()
        {
            FIRFilters = CollectionViewSource.GetDefaultView(beamEqualizer.FIRFilters);
            if (!MainViewModel.AdminMode)
            {
                FIRFilters = CollectionViewSource.GetDefaultView(new ObservableCollection<BeamFilter>(beamEqualizer.FIRFilters.Where(f => !f.IsProtected)));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied first, so a subscriber leaving between the null check and the call
        /// cannot cause a NullReferenceException.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
