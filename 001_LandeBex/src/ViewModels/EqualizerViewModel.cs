using LandeBex.Commands;
using LandeBex.Models;
using LandeBex.Properties;
using MathNet.Numerics.IntegralTransforms;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace LandeBex.ViewModels
{
    public class EqualizerViewModel : INotifyPropertyChanged
    {
        private PlotModel plotModelMagnitude;
        private PlotModel plotModelPhase;
        private PlotModel plotModelTime;
        private LineSeries totalPhaseSeries;
        private LineSeries currentPhaseSeries;
        private LineSeries firPhaseSeries;
        private AreaSeries timeSeries;
        private LogarithmicAxis frequencyAxis = new LogarithmicAxis();
        private LinearAxis magnitudeAxis = new LinearAxis();
        private LogarithmicAxis frequencyAxis2 = new LogarithmicAxis();
        private LinearAxis phaseAxis = new LinearAxis();
        private LinearAxis timeAxis = new LinearAxis();
        private LinearAxis amplitudeAxis = new LinearAxis();

        public PlotModel PlotModelMagnitude
        {
            get { return plotModelMagnitude; }
            set { this.plotModelMagnitude = value; this.OnPropertyChanged("PlotModelMagnitude"); }
        }

        public PlotModel PlotModelPhase
        {
            get { return plotModelPhase; }
            set { this.plotModelPhase = value; this.OnPropertyChanged("PlotModelPhase"); }
        }

        public PlotModel PlotModelTime
        {
            get { return plotModelTime; }
            set { this.plotModelTime = value; this.OnPropertyChanged("PlotModelTime"); }
        }

        public LineSeries CurrentMagnitudeSeries { get; set; }
        public AreaSeries TotalMagnitudeSeries { get; set; }
        public LineSeries FirMetaMagnitudeSeries { get; set; }
        public LineSeries FirMetaPhaseSeries { get; set; }

        private Equalizer equalizer;
        public Equalizer Equalizer { get { return equalizer; } set { equalizer = value; this.OnPropertyChanged("Equalizer"); } }


        private ICollectionView iirFilters;
        public ICollectionView IIRFilters { get { return iirFilters; } set { iirFilters = value; this.OnPropertyChanged("IIRFilters"); } }
 
        private ICollectionView firFilters;
        public ICollectionView FIRFilters { get { return firFilters; } set { firFilters = value; this.OnPropertyChanged("FIRFilters"); } }

        public MainViewModel MainViewModel { get; }

        public EqualizerViewModel(Equalizer equalizer, MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            this.equalizer = equalizer;
            updateIIRFiltersList();
            updateFIRFiltersList();

           
            AddIIRFilterCommand = new AddIIRFilterCommand(this);
            AddFIRFilterCommand = new AddFIRFilterCommand(this);
            DeleteIIRFilterCommand = new DeleteIIRFilterCommand(this);
            DeleteFIRFilterCommand = new DeleteFIRFilterCommand(this);
            LoadEqualizerCommand = new LoadEqualizerCommand(this.equalizer, this);
            SaveEqualizerCommand = new SaveEqualizerCommand(this.equalizer, this);
            ResetEqualizerCommand = new ResetEqualizerCommand(this);
            ShowFIRFrequencyResponse = new ShowFIRFrequencyResponse(this);
            BypassIIRCommand = new BypassIIRCommand(this);
            BypassFIRCommand = new BypassFIRCommand(this);
            LoadFIRCommand = new LoadFIRCommand(this);
            SaveFIRCommand = new SaveFIRCommand(this);
            SaveIIRCommand = new SaveIIRCommand(this);
            ProtectAllFiltersCommand = new ProtectAllFiltersCommand(this);

            plotModelMagnitude = new PlotModel();
            plotModelMagnitude.Background = OxyColors.Transparent;
            plotModelMagnitude.PlotAreaBackground = OxyColors.Transparent;

            this.magnitudeAxis.Minimum = -30;
            this.magnitudeAxis.Maximum = 15;
            this.magnitudeAxis.AbsoluteMinimum = -30;
            this.magnitudeAxis.AbsoluteMaximum = 15;
            this.magnitudeAxis.Title = Resources.MagnitudeWithUnit;
            this.magnitudeAxis.Position = AxisPosition.Left;
            this.magnitudeAxis.MajorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis.MajorStep = 10;
            this.magnitudeAxis.MinorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis.MinorStep = 2;
            this.magnitudeAxis.IsZoomEnabled = false;

            this.frequencyAxis.Minimum = mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis.Maximum = mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis.AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis.AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis.Title = Resources.FrequencyWithUnit;
            this.frequencyAxis.Position = AxisPosition.Bottom;
            this.frequencyAxis.MajorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis.MajorStep = 10;
            this.frequencyAxis.MinorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis.MinorStep = 1;
            this.frequencyAxis.IsZoomEnabled = false;

            plotModelMagnitude.Axes.Add(frequencyAxis);
            plotModelMagnitude.Axes.Add(magnitudeAxis);

            TotalMagnitudeSeries = new AreaSeries();
            TotalMagnitudeSeries.Color = OxyColor.FromArgb(equalizer.Parent.Color.A, equalizer.Parent.Color.R, equalizer.Parent.Color.G, equalizer.Parent.Color.B);
            plotModelMagnitude.Series.Add(TotalMagnitudeSeries);

            CurrentMagnitudeSeries = new LineSeries();
            CurrentMagnitudeSeries.Color = OxyColors.White;
            plotModelMagnitude.Series.Add(CurrentMagnitudeSeries);

            FirMetaMagnitudeSeries = new LineSeries();
            FirMetaMagnitudeSeries.Color = OxyColors.LightGray;
            plotModelMagnitude.Series.Add(FirMetaMagnitudeSeries);

            plotModelPhase = new PlotModel();
            plotModelPhase.Background = OxyColors.Transparent;
            plotModelPhase.PlotAreaBackground = OxyColors.Transparent;

            plotModelMagnitude.Background = OxyColors.Transparent;
            plotModelMagnitude.PlotAreaBackground = OxyColors.Transparent;

            this.phaseAxis.Minimum = -180;
            this.phaseAxis.Maximum = 180;
            this.phaseAxis.AbsoluteMinimum = -180;
            this.phaseAxis.AbsoluteMaximum = 180;
            this.phaseAxis.Title = Resources.PhaseWithUnit;
            this.phaseAxis.Position = AxisPosition.Left;
            this.phaseAxis.MajorGridlineStyle = LineStyle.Solid;
            this.phaseAxis.MajorStep = 90;
            this.phaseAxis.MinorGridlineStyle = LineStyle.Solid;
            this.phaseAxis.MinorStep = 45;
            this.phaseAxis.IsZoomEnabled = false;

            this.frequencyAxis2.Minimum = mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis2.Maximum = mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis2.AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis2.AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis2.Title = Resources.FrequencyWithUnit;
            this.frequencyAxis2.Position = AxisPosition.Bottom;
            this.frequencyAxis2.MajorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis2.MajorStep = 10;
            this.frequencyAxis2.MinorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis2.MinorStep = 1;
            this.frequencyAxis2.IsZoomEnabled = false;


            plotModelPhase.Axes.Add(frequencyAxis2);
            plotModelPhase.Axes.Add(phaseAxis);

            totalPhaseSeries = new LineSeries();
            totalPhaseSeries.Color = OxyColor.FromArgb(equalizer.Parent.Color.A, equalizer.Parent.Color.R, equalizer.Parent.Color.G, equalizer.Parent.Color.B);
            plotModelPhase.Series.Add(totalPhaseSeries);

            currentPhaseSeries = new LineSeries();
            currentPhaseSeries.Color = OxyColors.White;
            plotModelPhase.Series.Add(currentPhaseSeries);

            firPhaseSeries = new LineSeries();
            firPhaseSeries.Color = OxyColors.LightGray;
            plotModelPhase.Series.Add(firPhaseSeries);

            FirMetaPhaseSeries = new LineSeries();
            FirMetaPhaseSeries.Color = OxyColors.LightGray;
            plotModelPhase.Series.Add(FirMetaPhaseSeries);

            plotModelTime = new PlotModel();
            plotModelTime.Background = OxyColors.Transparent;
            plotModelTime.PlotAreaBackground = OxyColors.Transparent;

            this.amplitudeAxis.Title = Resources.Amplitude;
            this.amplitudeAxis.Position = AxisPosition.Left;
            this.amplitudeAxis.MajorGridlineStyle = LineStyle.Solid;
            this.amplitudeAxis.MinorGridlineStyle = LineStyle.Solid;
            this.amplitudeAxis.IsZoomEnabled = false;

            this.timeAxis.Minimum = 0;
            // Axis length is the FIR length in milliseconds, e.g. 1024 taps at 48000 Hz gives
            // about 21.3 ms.
            this.timeAxis.Maximum = equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps / Convert.ToDouble(equalizer.Parent.Parent.getDatasheet().SamplingRate) * 1000;
            this.timeAxis.AbsoluteMinimum = timeAxis.Minimum;
            this.timeAxis.AbsoluteMaximum = timeAxis.Maximum;
            this.timeAxis.Title = Resources.TimeWithUnit;
            this.timeAxis.Position = AxisPosition.Bottom;
            this.timeAxis.MajorGridlineStyle = LineStyle.Solid;
            this.timeAxis.MajorStep = 2;
            this.timeAxis.MinorGridlineStyle = LineStyle.Solid;
            this.timeAxis.MinorStep = .5;
            this.timeAxis.IsZoomEnabled = false;
            this.timeAxis.IsPanEnabled = false;


            plotModelTime.Axes.Add(this.amplitudeAxis);
            plotModelTime.Axes.Add(this.timeAxis);

            timeSeries = new AreaSeries();
            timeSeries.Color = OxyColor.FromArgb(equalizer.Parent.Color.A, equalizer.Parent.Color.R, equalizer.Parent.Color.G, equalizer.Parent.Color.B);
            plotModelTime.Series.Add(timeSeries);

            this.equalizer.PropertyChanged += equalizer_PropertyChanged;

            // Leading anchor at -50 dB; bins follow, then two trailing anchors, giving the area
            // series a closed outline.
            TotalMagnitudeSeries.Points.Add(new DataPoint(0, -50));

            // Bins are geometric: each is the previous times FrequencyResolution, e.g. from 20
            // with ratio 1.1 the bins are 20, 22, 24.2 and so on up to the upper boundary. A ratio
            // of 1 or less would never terminate.
            for (double FreqBin = mainViewModel.FrequencyLowerBoundary; FreqBin <= mainViewModel.FrequencyUpperBoundary; FreqBin *= mainViewModel.FrequencyResolution)
            {
                this.CurrentMagnitudeSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.TotalMagnitudeSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.currentPhaseSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.totalPhaseSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.FirMetaMagnitudeSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.FirMetaPhaseSeries.Points.Add(new DataPoint(FreqBin, 0));
                this.firPhaseSeries.Points.Add(new DataPoint(FreqBin, 0));

            }
            TotalMagnitudeSeries.Points.Add(new DataPoint(50000, -50));
            TotalMagnitudeSeries.Points.Add(new DataPoint(0, -50));

            // One time point per coefficient, overwritten in place on every update so the series
            // length stays fixed.
            for (int i = 0; i < equalizer.FirCoefficients.Length; i++)
            {
                this.timeSeries.Points.Add(new DataPoint(i / Convert.ToDouble(equalizer.Parent.Parent.getDatasheet().SamplingRate) * 1000, 0));
            }
            this.refreshPlotModelColors();
            this.UpdatePlot();
        }

        /// <summary>
        /// Pulls text and grid colours from the application resources; call again after a theme
        /// change, since the plot models keep the colours copied here.
        /// </summary>
        public void refreshPlotModelColors()
        {
            Color mainWindowForegroundColor = ((SolidColorBrush)Application.Current.Resources["TextBrush"]).Color;
            OxyColor mainWindowForegroundOxyColor = OxyColor.FromRgb(mainWindowForegroundColor.R, mainWindowForegroundColor.G, mainWindowForegroundColor.B);
            this.plotModelMagnitude.TextColor = mainWindowForegroundOxyColor;
            this.plotModelPhase.TextColor = mainWindowForegroundOxyColor;
            this.plotModelTime.TextColor = mainWindowForegroundOxyColor;
            this.plotModelMagnitude.PlotAreaBorderColor = mainWindowForegroundOxyColor;
            this.plotModelPhase.PlotAreaBorderColor = mainWindowForegroundOxyColor;
            this.plotModelTime.PlotAreaBorderColor = mainWindowForegroundOxyColor;
            this.magnitudeAxis.TicklineColor = mainWindowForegroundOxyColor;
            this.frequencyAxis.TicklineColor = mainWindowForegroundOxyColor;
            this.phaseAxis.TicklineColor = mainWindowForegroundOxyColor;
            this.frequencyAxis2.TicklineColor = mainWindowForegroundOxyColor;
            this.amplitudeAxis.TicklineColor = mainWindowForegroundOxyColor;
            this.timeAxis.TicklineColor = mainWindowForegroundOxyColor;

            Color majorGridColor = (Color)Application.Current.Resources["MajorGridLineColor"];
            OxyColor majorGridOxyColor = OxyColor.FromRgb(majorGridColor.R, majorGridColor.G, majorGridColor.B);
            this.magnitudeAxis.MajorGridlineColor = majorGridOxyColor;
            this.frequencyAxis.MajorGridlineColor = majorGridOxyColor;
            this.phaseAxis.MajorGridlineColor = majorGridOxyColor;
            this.frequencyAxis2.MajorGridlineColor = majorGridOxyColor;
            this.amplitudeAxis.MajorGridlineColor = majorGridOxyColor;
            this.timeAxis.MajorGridlineColor = majorGridOxyColor;

            Color minorGridColor = (Color)Application.Current.Resources["MinorGridLineColor"];
            OxyColor minorGridOxyColor = OxyColor.FromRgb(minorGridColor.R, minorGridColor.G, minorGridColor.B);
            this.magnitudeAxis.MinorGridlineColor = minorGridOxyColor;
            this.frequencyAxis.MinorGridlineColor = minorGridOxyColor;
            this.phaseAxis.MinorGridlineColor = minorGridOxyColor;
            this.frequencyAxis2.MinorGridlineColor = minorGridOxyColor;
            this.amplitudeAxis.MinorGridlineColor = minorGridOxyColor;
            this.timeAxis.MinorGridlineColor = minorGridOxyColor;
        }


        /// <summary>
        /// Every equalizer property change triggers a full redraw.
        /// </summary>
        private void equalizer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to the FIR list or to IsWindowActivated marks the FIR plot as out of date
            // before redrawing, which makes the meta curves visible.
            if (e.PropertyName.Equals("FIRFilters") || e.PropertyName.Equals("IsWindowActivated"))
            {
                equalizer.IsFIRPlotInconsistent = true;
            }
            this.UpdatePlot();
        }

        #region Commands
        public ResetEqualizerCommand ResetEqualizerCommand { get; private set; }
        public LoadEqualizerCommand LoadEqualizerCommand { get; private set; }
        public SaveEqualizerCommand SaveEqualizerCommand { get; private set; }
        public ICommand AddIIRFilterCommand { get; private set; }
        public ICommand AddFIRFilterCommand { get; private set; }
        public ICommand DeleteIIRFilterCommand { get; private set; }
        public ICommand DeleteFIRFilterCommand { get; private set; }
        public LoadFIRCommand LoadFIRCommand { get; private set; }
        public SaveFIRCommand SaveFIRCommand { get; private set; }
        public SaveIIRCommand SaveIIRCommand { get; private set; }
        public ShowFIRFrequencyResponse ShowFIRFrequencyResponse { get; private set; }
        public ProtectAllFiltersCommand ProtectAllFiltersCommand { get; private set; }
        public BypassFIRCommand BypassFIRCommand { get; private set; }
        public BypassIIRCommand BypassIIRCommand { get; private set; }
        #endregion

        private int selectedIndexIIR;

        public int SelectedIndexIIR
        {
            get { return selectedIndexIIR; }
            set
            {
                selectedIndexIIR = value;
                this.OnPropertyChanged("SelectedIndexIIR");
            }
        }

        private int selectedIndexFIR;

        public int SelectedIndexFIR
        {
            get { return selectedIndexFIR; }
            set
            {
                selectedIndexFIR = value;
                this.OnPropertyChanged("SelectedIndexFIR");
            }
        }

        private Filter selectedFilter;

        /// <summary>
        /// Setting the selection redraws at once so the white curves follow the chosen filter; null
        /// hides them.
        /// </summary>
        public Filter SelectedFilter
        {
            get { return selectedFilter; }
            set
            {
                selectedFilter = value;
                this.OnPropertyChanged("SelectedFilter");
                this.UpdatePlot();
            }
        }

        public void UpdatePlot()
        {
            // Everything below runs inside a catch-all, so any failure leaves the plots partly
            // updated with no message.
            Device device = this.equalizer.Parent.Parent.getDevice();
            try
            {
                if (selectedFilter == null)
                {
                    CurrentMagnitudeSeries.IsVisible = false;
                }
                else
                {
                    CurrentMagnitudeSeries.IsVisible = true;
                    device.UpdateMagnitudeSeries(CurrentMagnitudeSeries, (double f, int i) => { return this.selectedFilter.transferFuncMagnitude(f); });
                }
                // The first and last points of the total area series are fixed anchors at -50 dB,
                // so the filled area closes along the bottom of the plot; UpdateMagnitudeSeries
                // may overwrite them, so they are reset around the call.
                this.TotalMagnitudeSeries.Points[0] = new DataPoint(this.MainViewModel.FrequencyLowerBoundary, -50);
                device.UpdateMagnitudeSeries(TotalMagnitudeSeries, (double f, int i) => { return equalizer.IirTransferFunctionPoints[i].Magnitude * equalizer.FirTransferFunctionPoints[i].Magnitude; });
                // Index FrequencyBinCount is the last point because the series holds one leading
                // anchor before the bins; this assumes the constructor loop produced exactly
                // FrequencyBinCount bins.
                this.TotalMagnitudeSeries.Points[this.MainViewModel.FrequencyBinCount] = new DataPoint(this.MainViewModel.FrequencyUpperBoundary, -50);

                Complex[] firMetaPoints = new Complex[this.MainViewModel.FrequencyBinCount];
                for (int i = 0; i < this.MainViewModel.FrequencyBinCount; i++)
                {
                    double f = this.MainViewModel.FrequencyLowerBoundary * Math.Pow(this.MainViewModel.FrequencyResolution, i);
                    // The meta FIR response multiplies the complex responses of the activated FIR
                    // filters the user may see; protected filters count only in admin mode, except
                    // crossover and brick types, which always count. An empty set yields 1+0i,
                    // i.e. 0 dB and zero phase.
                    firMetaPoints[i] = equalizer.FIRFilters.Where(filter => filter.Activated).Where(filter => this.MainViewModel.AdminMode || !filter.IsProtected || filter is CrossoverLowpass || filter is CrossoverHighpass || filter is BrickLowpass || filter is BrickHighpass).Select(filter => filter.transferFuncValue(f)).Aggregate(new Complex(1, 0), (x, y) => x * y);

                }
                // The meta curves appear only while FIR is not bypassed and the plotted FIR
                // response is marked as out of date.
                FirMetaMagnitudeSeries.IsVisible = !equalizer.FIRBypassed && equalizer.IsFIRPlotInconsistent;
                if (FirMetaMagnitudeSeries.IsVisible)
                {
                    device.UpdateMagnitudeSeries(FirMetaMagnitudeSeries, (double f, int i) => { return firMetaPoints[i].Magnitude; });
                }


                // Redraws go through the dispatcher so they run on the UI thread regardless of
                // which thread raised the update.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.plotModelMagnitude.InvalidatePlot(false);
                });

                if (selectedFilter == null)
                {
                    this.currentPhaseSeries.IsVisible = false;
                }
                else
                {
                    this.currentPhaseSeries.IsVisible = true;
                    device.UpdatePhaseSeries(this.currentPhaseSeries, (double f, int i) => { return this.selectedFilter.transferFuncPhase(f); }, false, equalizer);

                }
                device.UpdatePhaseSeries(this.totalPhaseSeries, (double f, int i) => { return equalizer.IirTransferFunctionPoints[i].Phase + equalizer.FirTransferFunctionPoints[i].Phase; }, true, equalizer);

                this.FirMetaPhaseSeries.IsVisible = !equalizer.FIRBypassed && equalizer.IsFIRPlotInconsistent;
                if (FirMetaPhaseSeries.IsVisible)
                {
                    device.UpdatePhaseSeries(FirMetaPhaseSeries, (double f, int i) => { return firMetaPoints[i].Phase; }, true, equalizer);
                }


                if (!equalizer.IsPhaseUnwrapped)
                {
                    this.phaseAxis.Minimum = -180;
                    this.phaseAxis.Maximum = 180;
                    this.phaseAxis.AbsoluteMinimum = -180;
                    this.phaseAxis.AbsoluteMaximum = 180;
                }
                else
                {
                    // With unwrapped phase the axis spans the combined extreme of the total and
                    // selected-filter curves; a bound of exactly zero falls back to ±180.
                    double minPhase = (this.totalPhaseSeries.Points.Min(p => p.Y) < this.currentPhaseSeries.Points.Min(p => p.Y) ? this.totalPhaseSeries.Points.Min(p => p.Y) : this.currentPhaseSeries.Points.Min(p => p.Y));
                    double maxPhase = (this.totalPhaseSeries.Points.Max(p => p.Y) > this.currentPhaseSeries.Points.Max(p => p.Y) ? this.totalPhaseSeries.Points.Max(p => p.Y) : this.currentPhaseSeries.Points.Max(p => p.Y));
                    this.phaseAxis.Minimum = (minPhase == 0 ? -180 : minPhase);
                    this.phaseAxis.Maximum = (maxPhase == 0 ? 180 : maxPhase);
                    this.phaseAxis.AbsoluteMinimum = this.phaseAxis.Minimum;
                    this.phaseAxis.AbsoluteMaximum = this.phaseAxis.Maximum;
                    // Major step is a quarter of the span in whole turns, rounded down to full
                    // turns: a span of 1440 degrees gives floor(4)/4*360 = 360. Spans under 1440
                    // give zero and fall back to 90.
                    double majorStep = Math.Floor((this.phaseAxis.Maximum - this.phaseAxis.Minimum) / 360) / 4 * 360;
                    this.phaseAxis.MajorStep = (majorStep == 0 ? 90 : majorStep);
                    // Minor gridlines sit halfway between major ones.
                    this.phaseAxis.MinorStep = this.phaseAxis.MajorStep / 2.0;
                }

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.plotModelPhase.InvalidatePlot(false);
                });

                // Array sized to the datasheet tap count; only used when the coefficients are
                // shifted, otherwise replaced by the equalizer's own array.
                double[] firCoefficients = new double[equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps];
                if (!equalizer.AreCoefficientsShifted)
                {
                    firCoefficients = equalizer.FirCoefficients;
                }
                else
                {
                    // Swaps the two halves of the coefficient array so the second half plots
                    // first, e.g. with 8 taps indices 4..7 go to 0..3 and 0..3 go to 4..7. An odd
                    // tap count leaves the last element at zero.
                    Array.Copy(equalizer.FirCoefficients, equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2, firCoefficients, 0, equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2);
                    Array.Copy(equalizer.FirCoefficients, 0, firCoefficients, equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2, equalizer.Parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2);
                }
                for (int i = 0; i < firCoefficients.Length; i++)
                {
                    // Sample index becomes milliseconds: index i at 48000 Hz plots at i/48000*1000
                    // ms.
                    timeSeries.Points[i] = new DataPoint(i / Convert.ToDouble(equalizer.Parent.Parent.getDatasheet().SamplingRate) * 1000, firCoefficients[i]);
                }
                this.amplitudeAxis.Minimum = firCoefficients.Min();
                this.amplitudeAxis.Maximum = firCoefficients.Max();
                this.amplitudeAxis.AbsoluteMinimum = amplitudeAxis.Minimum;
                this.amplitudeAxis.AbsoluteMaximum = amplitudeAxis.Maximum;

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.plotModelTime.InvalidatePlot(false);
                });

                // After the equalizer plots, the device's combined output or input plot is
                // refreshed to match.
                if (this.MainViewModel.CurrentDevice != null)
                {
                    if (equalizer.Parent is Output)
                    {
                        this.MainViewModel.CurrentDevice.UpdateOutputPlotSeries();
                    }
                    else
                    {
                        this.MainViewModel.CurrentDevice.UpdateInputPlot();
                    }
                }
            } catch (Exception)
            {
            }
        }

        public string Title
        {
            get
            {
                string name = "";
                // The parent's name is appended in parentheses only when it is not empty.
                if (!this.equalizer.Parent.Name.Equals("")) { name = " (" + this.equalizer.Parent.Name + ")"; }

                if (this.equalizer.Parent is Input)
                {
                    return Resources.EqualizerOfInput + " " + this.equalizer.Parent.Number + name;
                }
                else
                {
                    return Resources.EqualizerOfOutput + " " + this.equalizer.Parent.Number + name;
                }
            }
        }

        /// <summary>
        /// In admin mode the view wraps the live collection; otherwise it wraps a filtered copy
        /// without protected filters, which does not follow later changes until this method runs
        /// again.
        /// </summary>
        public void updateIIRFiltersList()
        {
            this.IIRFilters = CollectionViewSource.GetDefaultView(this.equalizer.IIRFilters);
            if (!this.MainViewModel.AdminMode)
            {
                this.IIRFilters = CollectionViewSource.GetDefaultView(new ObservableCollection<Filter>(this.equalizer.IIRFilters.Where(f => !f.IsProtected)));
            }
        }

        /// <summary>
        /// Same rule as the IIR list: a filtered snapshot outside admin mode, the live collection
        /// inside it.
        /// </summary>
        public void updateFIRFiltersList()
        {
            this.FIRFilters = CollectionViewSource.GetDefaultView(this.equalizer.FIRFilters);
            if (!this.MainViewModel.AdminMode)
            {
                this.FIRFilters = CollectionViewSource.GetDefaultView(new ObservableCollection<Filter>(this.equalizer.FIRFilters.Where(f => !f.IsProtected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
