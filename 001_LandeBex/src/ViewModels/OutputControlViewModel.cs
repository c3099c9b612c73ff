/*
 * Backs one output strip: it wraps an Output with per-output commands and, by watching the
 * output's notices, asks the current device to rebuild its output plot when the level or the plot
 * switch changes. The reset, save and load commands get this view model, while the equalizer and
 * limiter commands get the main view model.
 */
using System;
using System.ComponentModel;
using LandeBex.Models;
using LandeBex.Commands;
using LandeBex.ViewModels;

namespace LandeBex.ViewModels
{
    public class OutputControlViewModel : INotifyPropertyChanged
    {

        public ShowLimiterCommand ShowLimiterCommand { get; private set; }
        public ShowOutputEqualizerCommand ShowOutputEqualizerCommand { get; private set; }
        public ResetOutputCommand ResetOutputCommand { get; private set; }
        public LoadOutputCommand LoadOutputCommand { get; private set; }
        public SaveOutputCommand SaveOutputCommand { get; private set; }
        public LoadOutputImageCommand LoadOutputImageCommand { get; private set; }
        public ActivateOnlyOneOutputPlotCommand ActivateOnlyOneOutputPlotCommand { get; private set; }

        private Output output;
        public Output Output
        {
            get { return this.output; }
            set { this.output = value; OnPropertyChanged("Output"); }
        }
        /// <summary>
        /// Set once by the constructor; used to find the current device when the output changes.
        /// </summary>
        public MainViewModel MainViewModel { get; }
        /// <summary>
        /// Read live from the parent device's data sheet on every get; no change notice is raised
        /// for it.
        /// </summary>
        public double MaximalDelay { get { return output.Parent.getDatasheet().MaximalDelay; } }

        public OutputControlViewModel(Output output, MainViewModel mainViewModel)
        {
            this.output = output;
            MainViewModel = mainViewModel;
            ResetOutputCommand = new ResetOutputCommand(output, this);
            SaveOutputCommand = new SaveOutputCommand(output, this);
            LoadOutputCommand = new LoadOutputCommand(output, this);
            ShowOutputEqualizerCommand = new ShowOutputEqualizerCommand(output, mainViewModel);
            ShowLimiterCommand = new ShowLimiterCommand(output, mainViewModel);
            LoadOutputImageCommand = new LoadOutputImageCommand(output);
            ActivateOnlyOneOutputPlotCommand = new ActivateOnlyOneOutputPlotCommand(output);
            output.PropertyChanged += output_PropertyChanged;
        }

        private void output_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Level" and "PlotActivated" matter; every other property name passes through
            // the switch unhandled.
            switch (e.PropertyName)
            {
                case "Level":
                case "PlotActivated":
                    // Plot series are rebuilt only when the current device is a MultiDevice; for
                    // other device types these changes do nothing here.
                    if (MainViewModel.CurrentDevice != null && (MainViewModel.CurrentDevice as Device) is MultiDevice)
                    {
                            MainViewModel.CurrentDevice.UpdateOutputPlotSeries();
                    }
                    break;
            }
        }

        #region EventHandler
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
