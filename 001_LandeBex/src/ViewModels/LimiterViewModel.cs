using System.ComponentModel;
using System.Windows;
using LandeBex.Commands;
using LandeBex.Models;
using MathNet.Numerics.LinearAlgebra.Double;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using LandeBex.Properties;

namespace LandeBex.ViewModels
{
	/// <summary>
	/// Combines limiter layout and it's corresponding properties like threshold, ration, etc.
	/// By adjusting these properties, limiter in backend will be changed automatically, without any manual refresh of UI.
	/// </summary>
	public class LimiterViewModel : INotifyPropertyChanged
	{
		private MainViewModel mainViewModel;
		public MainViewModel MainViewModel
		{
			get { return mainViewModel; }
		}


		private Limiter limiter;
		public Limiter Limiter
		{
			get { return limiter; }
			set { limiter = value; OnPropertyChanged("Limiter"); }
		}

		/// <summary>
		/// The tick spacing grows with the range. An RMS maximum of 160 or more gives minor 25 and
		/// major 50, and anything below gives 10 and 25.
		/// </summary>
		public int RMS_AxisMinorStep {
			get {
				// These steps test RMS_Maximum, while the axis range is taken from RMS_Max. The
				// steps are read only once in the constructor.
				if (Limiter.RMS_Maximum >= 160) return 25;
				else return 10;
			}
		}
		public int RMS_AxisMajorStep
		{
			get
			{
				if (Limiter.RMS_Maximum >= 160) return 50;
				else return 25;
			}
		}
		public int Peak_AxisMinorStep
		{
			get
			{
				// Peak and clip switch at 250, not at the RMS cutoff of 160.
				if (Limiter.Peak_Maximum >= 250) return 25;
				else return 10;
			}
		}
		public int Peak_AxisMajorStep
		{
			get
			{
				if (Limiter.Peak_Maximum >= 250) return 50;
				else return 25;
			}
		}
		public int Clip_AxisMinorStep
		{
			get
			{
				if (Limiter.Clip_Maximum >= 250) return 25;
				else return 10;
			}
		}
		public int Clip_AxisMajorStep
		{
			get
			{
				if (Limiter.Clip_Maximum >= 250) return 50;
				else return 25;
			}
		}

		private PlotModel rms_limiterModel;
		public PlotModel RMS_LimiterModel
		{
			get { return rms_limiterModel; }
			set { rms_limiterModel = value; OnPropertyChanged("RMS_LimiterModel"); }
		}

		private PlotModel peak_limiterModel;
		public PlotModel Peak_LimiterModel
		{
			get { return peak_limiterModel; }
			set { peak_limiterModel = value; OnPropertyChanged("Peak_LimiterModel"); }
		}
		
		private PlotModel clip_limiterModel;
		public PlotModel Clip_LimiterModel
		{
			get { return clip_limiterModel; }
			set { clip_limiterModel = value; OnPropertyChanged("Clip_LimiterModel"); }
		}

		private LineSeries peak_limiterSeries;
		public LineSeries Peak_LimiterSeries
		{
			get { return peak_limiterSeries; }
			set { peak_limiterSeries = value; }
		}
		private LineSeries rms_limiterSeries;
		public LineSeries RMS_LimiterSeries
		{
			get { return rms_limiterSeries; }
			set { rms_limiterSeries = value; }
		}
		private LineSeries clip_limiterSeries;
		public LineSeries Clip_LimiterSeries
		{
			get { return clip_limiterSeries; }
			set { clip_limiterSeries = value; }
		}








		#region Commands
		public ShowLimiterCommand ShowLimiterCommand { get; private set; }
		public ResetLimiterCommand ResetLimiterCommand { get; private set; }
		public SaveLimiterCommand SaveLimiterCommand { get; private set; }
		public LoadLimiterCommand LoadLimiterCommand { get; private set; }


		#endregion


		public LimiterViewModel(Limiter limiter, MainViewModel mainViewModel)
		{
			this.mainViewModel = mainViewModel;
			this.limiter = limiter;

			ShowLimiterCommand = new ShowLimiterCommand(limiter.Parent, mainViewModel);
			ResetLimiterCommand = new ResetLimiterCommand(this);
			SaveLimiterCommand = new SaveLimiterCommand(this.limiter, this);
			LoadLimiterCommand = new LoadLimiterCommand(this);
			
			// Init threshold limiter plot:
			peak_limiterModel = new PlotModel();
			peak_limiterModel.Background = OxyColors.Transparent;
			peak_limiterModel.PlotAreaBackground = OxyColors.Transparent;
			peak_limiterModel.TextColor = OxyColors.White;
			peak_limiterModel.PlotAreaBorderColor = OxyColors.White;

			// The top and bottom axes share the same range and steps, so the plot stays square and
			// the line where output equals input runs diagonally.
			LinearAxis topAxis = new LinearAxis();
			topAxis.Minimum = 0;
			// The range is fixed from Peak_Max at construction. A later change to Peak_Max is not
			// rescaled here, only replotted.
			topAxis.Maximum = limiter.Peak_Max;
			topAxis.Title = Resources.LimiterOutputVoltage;
			topAxis.Position = AxisPosition.Top;
			topAxis.MajorGridlineColor = OxyColors.LightGray;
			topAxis.MajorGridlineStyle = LineStyle.Solid;
			topAxis.MajorStep = Peak_AxisMajorStep;
			topAxis.MinorGridlineColor = OxyColors.Gray;
			topAxis.MinorGridlineStyle = LineStyle.Solid;
			topAxis.MinorStep = Peak_AxisMinorStep;
			topAxis.TicklineColor = OxyColors.White;
			topAxis.IsZoomEnabled = false;

			LinearAxis bottomAxis = new LinearAxis();

			bottomAxis.Minimum = topAxis.Minimum;
			bottomAxis.Maximum = topAxis.Maximum;
			bottomAxis.Title = Resources.LimiterInputVoltage;
			bottomAxis.Position = AxisPosition.Bottom;
			bottomAxis.MajorGridlineColor = OxyColors.LightGray;
			bottomAxis.MajorGridlineStyle = LineStyle.Solid;
			bottomAxis.MajorStep = Peak_AxisMajorStep;
			bottomAxis.MinorGridlineColor = OxyColors.Gray;
			bottomAxis.MinorGridlineStyle = LineStyle.Solid;
			bottomAxis.MinorStep = Peak_AxisMinorStep;
			bottomAxis.TicklineColor = OxyColors.White;
			bottomAxis.IsZoomEnabled = false;

			
			peak_limiterModel.Axes.Add(bottomAxis);
			peak_limiterModel.Axes.Add(topAxis);

			// AreaSeries is assigned to a LineSeries field. This works because AreaSeries derives
			// from LineSeries in OxyPlot.
			peak_limiterSeries = new AreaSeries() { MarkerType = MarkerType.Circle, MarkerResolution = 3 };
			if (limiter.Peak_Activated)
			{
				// An active stage is drawn in its parent's color, and an inactive one in gray. The
				// same rule is applied again when the activation changes.
				peak_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
			}
			else
			{
				peak_limiterSeries.Color = OxyColors.Gray;
			}
			peak_limiterModel.Series.Add(peak_limiterSeries);

			// Init threshold limiter plot:
			rms_limiterModel = new PlotModel();
			rms_limiterModel.Background = OxyColors.Transparent;
			rms_limiterModel.PlotAreaBackground = OxyColors.Transparent;
			rms_limiterModel.TextColor = OxyColors.White;
			rms_limiterModel.PlotAreaBorderColor = OxyColors.White;
			
			LinearAxis rmsTopAxis = new LinearAxis();
			rmsTopAxis.Minimum = 0;
			rmsTopAxis.Maximum = limiter.RMS_Max;
			rmsTopAxis.Title = Resources.LimiterOutputVoltage;
			rmsTopAxis.Position = AxisPosition.Top;
			rmsTopAxis.MajorGridlineColor = OxyColors.LightGray;
			rmsTopAxis.MajorGridlineStyle = LineStyle.Solid;
			rmsTopAxis.MajorStep = RMS_AxisMajorStep;
			rmsTopAxis.MinorGridlineColor = OxyColors.Gray;
			rmsTopAxis.MinorGridlineStyle = LineStyle.Solid;
			rmsTopAxis.MinorStep = RMS_AxisMinorStep;
			rmsTopAxis.TicklineColor = OxyColors.White;
			rmsTopAxis.IsZoomEnabled = false;

			LinearAxis rmsBottomAxis = new LinearAxis();

			rmsBottomAxis.Minimum = rmsTopAxis.Minimum;
			rmsBottomAxis.Maximum = rmsTopAxis.Maximum;
			rmsBottomAxis.Title = Resources.LimiterInputVoltage;
			rmsBottomAxis.Position = AxisPosition.Bottom;
			rmsBottomAxis.MajorGridlineColor = OxyColors.LightGray;
			rmsBottomAxis.MajorGridlineStyle = LineStyle.Solid;
			rmsBottomAxis.MajorStep = RMS_AxisMajorStep;
			rmsBottomAxis.MinorGridlineColor = OxyColors.Gray;
			rmsBottomAxis.MinorGridlineStyle = LineStyle.Solid;
			rmsBottomAxis.MinorStep = RMS_AxisMinorStep;
			rmsBottomAxis.TicklineColor = OxyColors.White;
			rmsBottomAxis.IsZoomEnabled = false;


			rms_limiterModel.Axes.Add(rmsBottomAxis);
			rms_limiterModel.Axes.Add(rmsTopAxis);

			// Unlike the peak and clip series, the RMS series has no circle markers.
			rms_limiterSeries = new AreaSeries();
			if (limiter.RMS_Activated)
			{
				rms_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
			}
			else
			{
				rms_limiterSeries.Color = OxyColors.Gray;
			}
			rms_limiterModel.Series.Add(rms_limiterSeries);


			// Init threshold limiter plot:
			clip_limiterModel = new PlotModel();
			clip_limiterModel.Background = OxyColors.Transparent;
			clip_limiterModel.PlotAreaBackground = OxyColors.Transparent;
			clip_limiterModel.TextColor = OxyColors.White;
			clip_limiterModel.PlotAreaBorderColor = OxyColors.White;

			LinearAxis clipTopAxis = new LinearAxis();
			clipTopAxis.Minimum = 0;
			clipTopAxis.Maximum = limiter.Clip_Max;
			clipTopAxis.Title = Resources.LimiterOutputVoltage;
			clipTopAxis.Position = AxisPosition.Top;
			clipTopAxis.MajorGridlineColor = OxyColors.LightGray;
			clipTopAxis.MajorGridlineStyle = LineStyle.Solid;
			clipTopAxis.MajorStep = Clip_AxisMajorStep;
			clipTopAxis.MinorGridlineColor = OxyColors.Gray;
			clipTopAxis.MinorGridlineStyle = LineStyle.Solid;
			clipTopAxis.MinorStep = Clip_AxisMinorStep;
			clipTopAxis.TicklineColor = OxyColors.White;			
			clipTopAxis.IsZoomEnabled = false;

			LinearAxis clipBottomAxis = new LinearAxis();

			clipBottomAxis.Minimum = clipTopAxis.Minimum;
			clipBottomAxis.Maximum = clipTopAxis.Maximum;
			clipBottomAxis.Title = Resources.LimiterInputVoltage;
			clipBottomAxis.Position = AxisPosition.Bottom;
			clipBottomAxis.MajorGridlineColor = OxyColors.LightGray;
			clipBottomAxis.MajorGridlineStyle = LineStyle.Solid;
			clipBottomAxis.MajorStep = Clip_AxisMajorStep;
			clipBottomAxis.MinorGridlineColor = OxyColors.Gray;
			clipBottomAxis.MinorGridlineStyle = LineStyle.Solid;
			clipBottomAxis.MinorStep = Clip_AxisMinorStep;
			clipBottomAxis.TicklineColor = OxyColors.White;			
			clipBottomAxis.IsZoomEnabled = false;


			clip_limiterModel.Axes.Add(clipBottomAxis);
			clip_limiterModel.Axes.Add(clipTopAxis);

			clip_limiterSeries = new AreaSeries() { MarkerType = MarkerType.Circle, MarkerResolution = 3 };
			if (limiter.Clip_Activated)
			{
				clip_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
			}
			else
			{
				clip_limiterSeries.Color = OxyColors.Gray;
			}
			clip_limiterModel.Series.Add(clip_limiterSeries);
		

			
			// The subscription happens before the first UpdatePlot, so every later threshold,
			// knee, ratio or activation change redraws the affected curve. The handler is never
			// removed.
			this.limiter.PropertyChanged  += new PropertyChangedEventHandler(limiter_PropertyChanged);
			UpdatePlot();
		}

	

		void limiter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// The limiter's data points are recomputed before the plot is rebuilt, so the plot
				// reads the fresh curve.
				case "RMS_Threshold": case "RMS_SoftKnee": case "RMS_Ratio":
					Limiter.updateRMSDataPoints();
					UpdateRMSPlot();
					break;
				case "RMS_Activated":
					// On an activation change the color is set before the redraw, so the new color
					// appears in the same invalidate.
					if (Limiter.RMS_Activated)
					{
						rms_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
					}
					else
					{
						rms_limiterSeries.Color = OxyColors.Gray;
					}
					Limiter.updateRMSDataPoints();
					UpdateRMSPlot();
					break;
				case "Peak_SoftKnee": case "Peak_Threshold": case "Peak_Ratio":
					Limiter.updatePeakDataPoints();
					UpdatePeakPlot();
					break;
				case "Peak_Activated":
					if (Limiter.Peak_Activated)
					{
						peak_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
					}
					else
					{
						peak_limiterSeries.Color = OxyColors.Gray;
					}
					Limiter.updatePeakDataPoints();
					UpdatePeakPlot();
					break;
				// Only the threshold affects the clip curve, since the clip stage has no ratio or
				// knee here.
				case "Clip_Threshold":
					Limiter.updateClipDataPoints();
					UpdateClipPlot();
					break;
				case "Clip_Activated":
					if (Limiter.Clip_Activated)
					{
						clip_limiterSeries.Color = OxyColor.FromArgb(limiter.Parent.Color.A, limiter.Parent.Color.R, limiter.Parent.Color.G, limiter.Parent.Color.B);
					}
					else
					{
						clip_limiterSeries.Color = OxyColors.Gray;
					}
					Limiter.updateClipDataPoints();
					UpdateClipPlot();
					break;
				default:
					break;
			}
		}

		public void UpdatePlot()
		{
			UpdatePeakPlot();
			UpdateRMSPlot();
			UpdateClipPlot();
		}
		public void UpdatePeakPlot()
		{
			// Only the clear is marshalled to the UI thread. The following adds and the invalidate
			// run on the calling thread.
			Application.Current.Dispatcher.Invoke(() => { peak_limiterSeries.Points.Clear(); });

			// This samples one point per integer input from 0 to Peak_Max inclusive. For example,
			// Peak_Max 100 gives 101 points plus the closing point.
			for (int i = 0; i <= Limiter.Peak_Max; i++)
			{
				peak_limiterSeries.Points.Add(new DataPoint(i, Limiter.Peak_FuncPlot(i)));
			}
			// The final point at (Peak_Max, 0) drops the area back to the axis so the fill closes
			// along the right edge.
			peak_limiterSeries.Points.Add(new DataPoint(Limiter.Peak_Max, 0)); //Fix for y(Peak_Max) = Peak_Max
			// Passing true makes OxyPlot re-read the changed point list before drawing.
			peak_limiterModel.InvalidatePlot(true);
		}

		public void UpdateRMSPlot()
		{
			Application.Current.Dispatcher.Invoke(() => { rms_limiterSeries.Points.Clear(); });

			// This is the same sampling as the peak curve: integer steps from 0 to RMS_Max
			// inclusive, then a closing point at zero.
			for (int i = 0; i <= Limiter.RMS_Max; i++)
			{
				rms_limiterSeries.Points.Add(new DataPoint(i, Limiter.RMS_FuncPlot(i)));
			}
			rms_limiterSeries.Points.Add(new DataPoint(Limiter.RMS_Max, 0));
			rms_limiterModel.InvalidatePlot(true);
		}
		public void UpdateClipPlot()
		{
			Application.Current.Dispatcher.Invoke(() => { clip_limiterSeries.Points.Clear(); });

			for (int i = 0; i <= Limiter.Clip_Max; i++)
			{
				clip_limiterSeries.Points.Add(new DataPoint(i, Limiter.Clip_FuncPlot(i)));
			}
			clip_limiterSeries.Points.Add(new DataPoint(Limiter.Clip_Max, 0));
			clip_limiterModel.InvalidatePlot(true);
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
