/*
 * Models one beam-steering loudspeaker column. It holds the device's numbered presets, exchanges
 * them with the hardware as framed messages, simulates the radiated sound field, and builds the
 * plot models the views bind to. Device traffic goes through sendMessage and Communicator.Receive;
 * replies have the form number(values)names and are split on the parentheses and then on
 * semicolons, and preset frames travel in 256-byte chunks. After readDirectivity has loaded the
 * loudspeaker data once, updatePlots runs updateSimulationParameters, updateBeamSideViewPlot,
 * updateBeamSideViewPlotModel, updateBeamSPLPlot and updateBeamFrequencyPlot in that order, each
 * reading fields set by the ones before it. Setters of rendering parameters redraw at once, while
 * the *Async methods queue their work through updateAsync, where a newer request replaces a
 * waiting one. Presets and settings also round-trip through XML, and the current preset can be
 * exported as a comma-separated filter text.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using LandeBex.Enums;
using LandeBex.Misc;
using LandeBex.Properties;
using LandeBex.Utilities;
using LandeBex.ViewModels;
using MathNet.Numerics;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using PolygonAnnotation = OxyPlot.Annotations.PolygonAnnotation;

#endregion

namespace LandeBex.Models
{
    /// <summary>
    /// The messaging, connection state and shared plot members (plotModelOutputMagnitude,
    /// frequencyAxis, magnitudeAxis, the input and output series lists) come from the base classes.
    /// Everything beam-specific, from the simulation grid to the drawn beam rays, lives in the
    /// fields below.
    /// </summary>
    public class BeamDevice : Device
    {
        #region Fields

        /// <summary>
        /// Holds one BeamPreset per preset slot of the data sheet, numbered from 1 in list order.
        /// Index i therefore holds preset number i + 1, and SynchronizeDevice and readFromDocument
        /// rely on this when they turn a number back into an index.
        /// </summary>
        private ObservableCollection<BeamPreset> presets = new ObservableCollection<BeamPreset>();
        private BeamPreset selectedPreset;
        /// <summary>
        /// Typed view of the data sheet chosen by name in the constructor. Enclosure height and
        /// depth, speaker spacing, first-speaker offset, sensitivity, sampling rate, output count
        /// and the directivity file path all come from here.
        /// </summary>
        private BeamDataSheet beamDataSheet;

        // parameters visualized by plot model ------------------
        private PlotModel plotModelBeamSideView;
        /// <summary>
        /// These plot models are replaced by new PlotModel objects on every redraw rather than
        /// edited in place. That is why updateBeamSPLPlot and updateBeamFrequencyPlot raise their
        /// property-changed events by hand after assigning the fields.
        /// </summary>
        private PlotModel plotModelBeamSPL;
        private PlotModel plotModelFrequencyPlot;
        /// <summary>
        /// The axis fields are reassigned whenever their plot is rebuilt. SPLAxis is created by
        /// both updateBeamSPLPlot and updateBeamFrequencyPlot, so after updatePlots it refers to
        /// the frequency plot's axis, the one built last.
        /// </summary>
        private LinearAxis distanceAxis;
        private LinearAxis SPLAxis;

        //axes for side view
        private LinearAxis xAxisDepth;
        /// <summary>
        /// updateBeamSPLPlot reads the side view's axes back by position (0 for depth, 2 for the
        /// colour bar). These three must therefore be added to the side view in the order depth,
        /// height, colour bar.
        /// </summary>
        private LinearAxis yAxisHeight;
        private LinearColorAxis colorbarAxis;

        // data
        private double[,] gridAmplitude;
        /// <summary>
        /// gridAmplitude above is indexed [depth step, height step] at 0.1 m spacing and holds
        /// levels in dB rounded to 0.1; it is written by updateBeamSideViewPlot and read by the
        /// heat map and the SPL line. This array holds the level per frequency bin at the receiver
        /// point, smoothed or raw, and is rebuilt by updateBeamFrequencyPlot.
        /// </summary>
        private double[] frequencyResponse;


        // 1/1-, 1/3-Oktave-Band bei fcenter oder Breitband
        private string plotTitle;

        /// <summary>
        /// Degrees between rows of the directivity table. The constructor sets it to 360 divided by
        /// the row count, so 72 rows give 5°. interpolateDirectivityValue divides by it, so
        /// readDirectivity must have run first.
        /// </summary>
        private double angleStepSize;

        #endregion

        #region Properties

        public ObservableCollection<BeamPreset> Presets
        {
            get => presets;
            set
            {
                presets = value;
                OnPropertyChanged("Presets");
            }
        }

        /// <summary>
        /// Reads the base field currentPreset typed as BeamPreset. Setting it switches the device
        /// to another preset; when there is unsaved state the user is first asked whether to save
        /// it permanently.
        /// </summary>
        public BeamPreset CurrentPreset
        {
            get => currentPreset as BeamPreset;
            set
            {
                Message message;

                // The preset selector pushes null into the previous device when the current device
                // changes; that is no change of preset.
                if (value == null)
                    return;
                // The switch happens without asking only when the device counts as online and
                // saved. Every other status, offline included, goes through the dialog below.
                if (connectionStatus == ConnectionStatus.online_saved)
                {
                    // The LEDs are switched off before the preset is loaded. The device then loads
                    // the new preset by number, and the local copy is brought in line with it.
                    currentPreset = value;
                    message = new Message(Message.MessageType.controlLEDTimer,
                                          new object[] { false });
                    sendMessage(message); // switch off LED's

                    message = new Message(Message.MessageType.loadPreset, new object[] { currentPreset.Number, 1 });
                    sendMessage(message);
                    SynchronizePresetWrapper(currentPreset);
                    // The change notification is queued at ContextIdle priority instead of being
                    // raised here, so it arrives after the binding that called this setter has
                    // finished. The bound selector then reads the preset back.
                    Application.Current.Dispatcher.BeginInvoke(
                                                               (Action) (() =>
                                                                            {
                                                                                OnPropertyChanged("CurrentPreset");
                                                                            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                    // All three plot refreshes run synchronously on the calling thread, after the
                    // device messages have been sent.
                    UpdateInputPlot();
                    UpdateOutputPlotSeries();
                    updatePlots();
                }

                else
                {
                    // Any status other than online_saved leads here. The user chooses to save
                    // permanently and switch, switch without saving, or stay on the current
                    // preset.
                    var result = MessageBox.Show(Resources.SaveCurrentPresetPermanently, "",
                                                 MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    switch (result)
                    {
                        // Yes: the permanent-save message is sent before the load message, while
                        // the old preset is still the one loaded on the device.
                        case MessageBoxResult.Yes:
                            currentPreset = value;

                            message = new Message(Message.MessageType.controlLEDTimer,
                                                  new object[] { false });
                            sendMessage(message); // switch off LED's
                            message = new Message(Message.MessageType.savePresetPermanently);
                            sendMessage(message);
                            message = new Message(Message.MessageType.loadPreset, new object[] { currentPreset.Number, 1 });
                            sendMessage(message);
                            SynchronizePresetWrapper(currentPreset);
                            Application.Current.Dispatcher.BeginInvoke(
                                                                       (Action) (() =>
                                                                                    {
                                                                                        OnPropertyChanged("CurrentPreset");
                                                                                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                            UpdateInputPlot();
                            UpdateOutputPlotSeries();
                            updatePlots();
                            break;

                        // No: the new preset is loaded without saving, and ConnectionStatus is
                        // then set to online_saved directly rather than recomputed from the preset
                        // dates.
                        case MessageBoxResult.No:
                            currentPreset = value;

                            message = new Message(Message.MessageType.controlLEDTimer,
                                                  new object[] { false });
                            sendMessage(message); // switch off LED's
                            message = new Message(Message.MessageType.loadPreset,
                                                  new object[] { CurrentPreset.Number, 1 });
                            sendMessage(message);
                            SynchronizePresetWrapper(currentPreset);
                            Application.Current.Dispatcher.BeginInvoke(
                                                                       (Action) (() =>
                                                                                    {
                                                                                        OnPropertyChanged("CurrentPreset");
                                                                                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                            UpdateInputPlot();
                            UpdateOutputPlotSeries();
                            updatePlots();
                            ConnectionStatus = ConnectionStatus.online_saved;
                            break;

                        // Cancel: currentPreset keeps its old value. The deferred notification
                        // makes the bound selector read the old preset back and drop the user's
                        // pick.
                        case MessageBoxResult.Cancel:
                            Application.Current.Dispatcher.BeginInvoke(
                                                                       (Action) (() =>
                                                                                    {
                                                                                        OnPropertyChanged("CurrentPreset");
                                                                                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Kept apart from CurrentPreset: changing it only raises a notification and sends nothing
        /// to the device.
        /// </summary>
        public BeamPreset SelectedPreset
        {
            get => selectedPreset;
            set
            {
                selectedPreset = value;
                OnPropertyChanged("SelectedPreset");
            }
        }

        /// <summary>
        /// Stored through an as-cast, so a data sheet that is not a BeamDataSheet is stored as
        /// null.
        /// </summary>
        public override DataSheet DataSheet
        {
            get => beamDataSheet;
            set
            {
                beamDataSheet = value as BeamDataSheet;
                OnPropertyChanged("DataSheet");
            }
        }


        /// <summary>
        /// Switches the distance-dependent absorption factor in airAbsorption; while it is off that
        /// factor is 1. The setter redraws synchronously before it notifies.
        /// </summary>
        public bool AirAbsorptionEnabled
        {
            get => airAbsorptionEnabled;
            set
            {
                airAbsorptionEnabled = value;
                updatePlots();
                OnPropertyChanged("AirAbsorptionEnabled");
            }
        }

        /// <summary>
        /// Degrees Celsius, accepted from -50 to 50 inclusive. A value outside that range throws
        /// ArgumentException before the field changes, so the old value and the old plots stay.
        /// airAbsorption adds it to NaturalConstants.T0 to get an absolute temperature.
        /// </summary>
        public double AmbientTemperature
        {
            get => ambientTemperature;
            set
            {
                var minTemperature = -50d;
                var maxTemperature = 50d;
                if (value < minTemperature)
                {
                    throw new ArgumentException(String.Format(Resources.MinExceptionString, minTemperature) + " °C.");
                }

                if (value > maxTemperature)
                {
                    throw new ArgumentException(String.Format(Resources.MaxExceptionString, maxTemperature) + " °C.");
                }

                ambientTemperature = value;
                updatePlots();
                OnPropertyChanged("AmbientTemperature");
            }
        }

        /// <summary>
        /// Percent, accepted from 0 to 100 inclusive and checked the same way as the temperature.
        /// airAbsorption turns it into a water vapour share using the saturation pressure.
        /// </summary>
        public double RelativeHumidity
        {
            get => relativeHumidity;
            set
            {
                var minHumidity = 0;
                var maxHumidity = 100;
                if (value < minHumidity)
                {
                    throw new ArgumentException(String.Format(Resources.MinExceptionString, minHumidity) + " %.");
                }

                if (value > maxHumidity)
                {
                    throw new ArgumentException(String.Format(Resources.MaxExceptionString, maxHumidity) + " %.");
                }

                relativeHumidity = value;
                updatePlots();
                OnPropertyChanged("RelativeHumidity");
            }
        }

        /// <summary>
        /// Hectopascals, accepted from 300 to 1070.1 inclusive. airAbsorption multiplies the value
        /// by 100 to work in pascals.
        /// </summary>
        public double AtmosphericPressure
        {
            get => atmosphericPressure;
            set
            {
                var minPressure = 300;
                var maxPressure = 1070.1;
                if (value < minPressure)
                {
                    throw new ArgumentException(String.Format(Resources.MinExceptionString, minPressure) + " hPa.");
                }

                if (value > maxPressure)
                {
                    throw new ArgumentException(String.Format(Resources.MaxExceptionString, maxPressure) + " hPa.");
                }

                atmosphericPressure = value;
                updatePlots();
                OnPropertyChanged("AtmosphericPressure");
            }
        }


        /// <summary>
        /// Holds the frequency bins, the complex sensitivity per bin and the complex directivity
        /// table that readDirectivity loads. The simulation reads all three through this object.
        /// </summary>
        public LoudspeakerCharacteristics LoudspeakerCharacteristics
        {
            get => loudspeakerCharacteristics;
            set
            {
                loudspeakerCharacteristics = value;
                OnPropertyChanged("LoudspeakerCharacteristics");
            }
        }

        // rendering parameters ----------------------------------
        private bool airAbsorptionEnabled = true;
        /// <summary>
        /// Defaults are 20 °C, 60 % and 1013.25 hPa, all inside their setters' ranges.
        /// </summary>
        private double ambientTemperature = 20d;
        private double relativeHumidity = 60d;
        private double atmosphericPressure = 1013.25;

        /// <summary>
        /// Starts empty. The constructor fills it through readDirectivity before any simulation
        /// runs.
        /// </summary>
        private LoudspeakerCharacteristics loudspeakerCharacteristics = new LoudspeakerCharacteristics();

        // Frequency-Plot ---------------------------------------
        private int beamPlotFrequency = 1000;

        /// <summary>
        /// Centre frequency of the simulation in Hz, accepted from 200 to 16000 inclusive. The
        /// value is mapped to the index of the frequency bin with the smallest absolute difference.
        /// For example, with bins every 20 Hz from 20 Hz, both 1000 Hz and 1005 Hz map to index 49.
        /// </summary>
        public int BeamPlotFrequency
        {
            get => beamPlotFrequency;
            set
            {
                int minFrequency = 200;
                int maxFrequency = 16000;
                if (value < minFrequency)
                {
                    throw new ArgumentException(String.Format(Resources.FrequencyMinExceptionString, minFrequency));
                }

                if (value > maxFrequency)
                {
                    throw new ArgumentException(String.Format(Resources.FrequencyMaxExceptionString, maxFrequency));
                }

                beamPlotFrequency = value;
                // The bin index is stored before updateSimulationParameters runs, because that
                // method derives the seven simulated bins from it.
                beamPlotFrequencyIndex = LandeBex.Utilities.Extensions.FindClosestIndex<double, double>(
                                                                                                   beamPlotFrequency,
                                                                                                   loudspeakerCharacteristics.FrequencyBins,
                                                                                                   (target, element) =>
                                                                                                   Math.Abs(
                                                                                                            target - element),
                                                                                                   null);
                updateSimulationParameters();

                OnPropertyChanged("BeamPlotFrequency");

                // updatePlotsAsync redraws through updateAsync, so this setter returns before the
                // plots change.
                updatePlotsAsync();
            }
        }

        /// <summary>
        /// Index into loudspeakerCharacteristics.FrequencyBins of the centre bin. The default 49
        /// matches the 1000 Hz default only when the bins start at 20 Hz and step 20 Hz, since 20 +
        /// 49·20 = 1000.
        /// </summary>
        private int beamPlotFrequencyIndex = 49;

        public int BeamPlotFrequencyIndex
        {
            get => beamPlotFrequencyIndex;
            set
            {
                beamPlotFrequencyIndex = value;
                OnPropertyChanged("beamPlotFrequencyIndex");
            }
        }

        /// <summary>
        /// Bins simulated by updateBeamSideViewPlot, one per simulated frequency; the seven entries
        /// match frequencySimulationCount. updateSimulationParameters rewrites them, and in Single
        /// mode only entry 0 is used.
        /// </summary>
        private int[] beamPlotFrequencyIndices = { 49, 0, 0, 0, 0, 0, 0 };

        public int[] BeamPlotFrequencyIndices
        {
            get => beamPlotFrequencyIndices;
            set
            {
                beamPlotFrequencyIndices = value;
                OnPropertyChanged("BeamPlotFrequencyIndices");
            }
        }

        /// <summary>
        /// This field and the other static frequency settings below are static, so they are shared
        /// by every BeamDevice; setting one through any device changes it for all. This value is
        /// the bin spacing in Hz that updateSimulationParameters and the smoothing in
        /// updateBeamFrequencyPlot divide by.
        /// </summary>
        private static int frequencyStepSize = 20;

        public int FrequencyStepSize
        {
            get => frequencyStepSize;
            set
            {
                frequencyStepSize = value;
                OnPropertyChanged("FrequencyStepSize");
            }
        }


        /// <summary>
        /// Number of frequency bins. readDirectivity sizes its arrays from it and reads exactly
        /// this many values per line, and updateBeamFrequencyPlot loops over this many bins.
        /// </summary>
        private static int frequencySteps = 1000;

        public int FrequencySteps
        {
            get => frequencySteps;
            set
            {
                frequencySteps = value;
                OnPropertyChanged("FrequencySteps");
            }
        }

        private static int frequencyLowValue = 20;

        public int FrequencyLowValue
        {
            get => frequencyLowValue;
            set
            {
                frequencyLowValue = value;
                OnPropertyChanged("frequencyLowValue");
            }
        }


        // Frequency-Plot smoothing
        private bool frequencySmoothingEnabled = true;

        /// <summary>
        /// Rebuilds only the frequency plot, which uses loudspeakerPositions from the last
        /// updateBeamSideViewPlot. The side view and the SPL plot do not depend on this setting.
        /// </summary>
        public bool FrequencySmoothingEnabled
        {
            get => frequencySmoothingEnabled;
            set
            {
                frequencySmoothingEnabled = value;
                updateBeamFrequencyPlot();
                OnPropertyChanged("FrequencySmoothingEnabled");
            }
        }

        /// <summary>
        /// Smoothing width as a fraction 1/b of an octave: the default 3 gives third-octave
        /// windows, and larger values give narrower windows.
        /// </summary>
        private int frequencyPlotSmoothingFactor = 3;

        public int FrequencyPlotSmoothingFactor
        {
            get => frequencyPlotSmoothingFactor;
            set
            {
                frequencyPlotSmoothingFactor = value;
                updateBeamFrequencyPlot();
                OnPropertyChanged("FrequencyPlotSmoothingFactor");
            }
        }


        /// <summary>
        /// Horizontal distance in metres of the receiver point for the frequency plot. The same
        /// point is drawn as the receiver marker in the side view.
        /// </summary>
        private double frequencyPlotDistance = 10d;

        /// <summary>
        /// Accepted from 0 up to the current preset's audience depth. The check uses the raw value,
        /// which is then stored rounded to 0.1 m, so 4.26 becomes 4.3. Only the frequency plot and
        /// the side view model are rebuilt, because the level grid does not depend on the receiver
        /// point.
        /// </summary>
        public double FrequencyPlotDistance
        {
            get => frequencyPlotDistance;
            set
            {
                var minDistance = 0;
                var maxDistance = CurrentPreset.AudienceParameters.Depth;
                if (value < minDistance)
                {
                    throw new ArgumentException(String.Format(Resources.MinExceptionString, minDistance) + " m.");
                }

                if (value > maxDistance)
                {
                    throw new ArgumentException(String.Format(Resources.MaxExceptionString, maxDistance) + " m.");
                }

                frequencyPlotDistance = Math.Round(value, 1);
                updateBeamFrequencyPlot();
                updateBeamSideViewPlotModel();
                OnPropertyChanged("FrequencyPlotDistance");
            }
        }


        /// <summary>
        /// Number of frequencies simulated per redraw. It sizes the first dimension of the complex
        /// grid and fixes the length BeamPlotFrequencyIndices must have.
        /// </summary>
        private int frequencySimulationCount = 7;
        private SimulationTypeEnum simulationType;

        /// <summary>
        /// Selects how the seven bins are chosen and combined. Single uses one bin; SingleOct and
        /// ThirdOct spread seven bins across an octave or a third octave around the centre;
        /// Broadband picks seven fixed frequencies. The setter redraws through updatePlots, which
        /// recomputes the bins first.
        /// </summary>
        public SimulationTypeEnum SimulationType
        {
            get => simulationType;
            set
            {
                simulationType = value;
                updatePlots();
                OnPropertyChanged("SimulationType");
            }
        }

        /// <summary>
        /// Grid spacing of the simulation in metres, along depth and along height. The grid size,
        /// the heat map extent and updateBeamSPLPlot's row index all assume this spacing.
        /// </summary>
        private static double xStepsize = 0.1;
        private static double yStepsize = 0.1;

        // visualization -----------------------------
        // Farbe für Hörerhöhe

        private OxyColor listeningColor = OxyColors.Green;

        // Farben für Beamwinkel
        private OxyColor angleColor1 = OxyColors.Blue;
        /// <summary>
        /// One colour per beam, in beam order. Each opening-angle edge ray reuses the colour of its
        /// beam.
        /// </summary>
        private OxyColor angleColor2 = OxyColors.Cyan;
        private OxyColor angleColor3 = OxyColors.Pink;
        private OxyColor angleColor4 = OxyColors.Magenta;
        private double angleStrokeThickness = 2d;
        private double openingAngleStrokeThickness = 2d;
        // Farben für Beamöffnungswinkel

        // Linien für Winkel- und Geometrie-Daten ----------
        // Umriss Lautsprecher
        private List<Point> loudspeakerCornerPoints;
        /// <summary>
        /// Corner lists for the enclosure outline and for the filled strip below the drivers. Both
        /// are computed in updateBeamSideViewPlot and drawn as polygons by
        /// updateBeamSideViewPlotModel.
        /// </summary>
        private List<Point> electronicsCornerPoints;

        // Schallabstrahlpunkt
        private Point acousticCenter;

        // Hilfsendpunkt Verkippungswinkel
        private Point tiltAngleEndPoint;

        // Beamwinkelendpunkt 1
        private Point beamAngle1EndPoint;
        /// <summary>
        /// Start and end points of up to four beam rays and their edge rays. Only the points for
        /// the current beam count are recomputed, so points left from an earlier count stay in the
        /// fields but are not drawn.
        /// </summary>
        private Point beamAngle1StartPoint;

        // Beamwinkelendpunkt 2
        private Point beamAngle2EndPoint;
        private Point beamAngle2StartPoint;

        // Beamwinkelendpunkt 3
        private Point beamAngle3EndPoint;
        private Point beamAngle3StartPoint;

        // Beamwinkelendpunkt 4
        private Point beamAngle4EndPoint;
        private Point beamAngle4StartPoint;

        // Hörerhöhe Endpunkt
        private Point listeningHeightEndpoint;

        // Beamöffnungswinkelendpunkt 1
        private Point beamOpeningAngle1TopEndPoint;
        private Point beamOpeningAngle1BottomEndPoint;

        // Beamöffnungswinkelendpunkt 2
        private Point beamOpeningAngle2TopEndPoint;
        private Point beamOpeningAngle2BottomEndPoint;

        // Beamöffnungswinkelendpunkt 3
        private Point beamOpeningAngle3TopEndPoint;
        private Point beamOpeningAngle3BottomEndPoint;

        // Beamöffnungswinkelendpunkt 4
        private Point beamOpeningAngle4TopEndPoint;
        private Point beamOpeningAngle4BottomEndPoint;

        // Beamöffnungswinkelendpunkt 1
        private Point beamOpeningAngle1TopStartPoint;
        private Point beamOpeningAngle1BottomStartPoint;

        // Beamöffnungswinkelendpunkt 2
        private Point beamOpeningAngle2TopStartPoint;
        private Point beamOpeningAngle2BottomStartPoint;

        // Beamöffnungswinkelendpunkt 3
        private Point beamOpeningAngle3TopStartPoint;
        private Point beamOpeningAngle3BottomStartPoint;

        // Beamöffnungswinkelendpunkt 4
        private Point beamOpeningAngle4TopStartPoint;
        private Point beamOpeningAngle4BottomStartPoint;


        /// <summary>
        /// Driver positions in plot coordinates, in metres, filled in reverse order: index N-1 is
        /// the driver at the reference point, and index 0 is the driver farthest along the column
        /// from it. Output k of the preset is simulated at position k.
        /// </summary>
        private Point[] loudspeakerPositions;

        // Berechnungen----------------------------------------
        private Task queueTask;
        /// <summary>
        /// executionTask is the last task in the chain, whether running or waiting. cts belongs to
        /// the newest waiting continuation, and the actions' cancellation checks read this field at
        /// the moment they run.
        /// </summary>
        private Task executionTask;
        private CancellationTokenSource cts;
        private CancellationTokenSource plotTokenSource = new CancellationTokenSource();

        #endregion

        #region Constructors

        /// <summary>
        /// Construction order matters. The presets must exist before initializePlots reads the
        /// current preset's inputs and outputs. readDirectivity must fill the characteristics
        /// before angleStepSize and updatePlots use them. The axes must exist before
        /// RefreshPlotModelColors colours them.
        /// </summary>
        public BeamDevice(string name, MainViewModel mainViewModel) : base(mainViewModel)
        {
            // If GetDataSheet returns anything other than a BeamDataSheet, the as-cast gives null
            // and the next line throws NullReferenceException.
            beamDataSheet = mainViewModel.GetDataSheet(name) as BeamDataSheet;
            numberOfInputs = 1; //always 1 because we have balanced input in case of TwinPort
            numberOfOutputs = beamDataSheet.NumberOfOutputs;

            // The level arrays are sized from the counts above: one input slot, and one slot per
            // output.
            inputPrimaryLevels = new double[numberOfInputs];
            inputSecondaryLevels = new double[numberOfInputs];
            outputLevels = new double[numberOfOutputs];

            // Preset numbers run from 1 to NumberOfPresets, so Presets[i] always holds number i +
            // 1.
            for (var i = 1; i <= beamDataSheet.NumberOfPresets; i++)
            {
                var preset = new BeamPreset(i, "Preset " + i, this);
                Presets.Add(preset);
            }

            // SaveDate is taken after the presets are created. updateConnectionStatus later
            // compares the newest preset ModificationDate against it.
            SaveDate = DateTime.Now;
            // With zero presets the current preset stays null, and initializePlots below reads
            // CurrentPreset.Inputs. The data sheet therefore needs at least one preset.
            if (beamDataSheet.NumberOfPresets != 0)
            {
                currentPreset = Presets[0];
                selectedPreset = Presets[0];
            }

            initializePlots();

            UpdateOutputPlotSeries();

            UpdateInputPlot();
            readDirectivity();
            // Must follow readDirectivity, which sets the table this divides by; for example, 36
            // rows give 10° steps.
            angleStepSize = 360d / loudspeakerCharacteristics.Directivity.GetLength(0);

            updatePlots();

            RefreshPlotModelColors();

            // Switched on only at the very end, after all the setup above has run.
            SendMessagesActivated = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the current preset without the dialog, the device messages and the redraw that the
        /// CurrentPreset setter performs. Reset and SynchronizeDevice use it; it only stores the
        /// field and raises the change event.
        /// </summary>
        public void ChangeCurrentPresetWithoutMessageBox(BeamPreset newCurrentPreset)
        {
            currentPreset = newCurrentPreset;
            OnPropertyChanged("CurrentPreset");
        }

        /// <summary>
        /// Resets every preset, passing sendMessages through and false as the second argument, then
        /// redraws. Finally it makes the first preset current without a dialog or load message, so
        /// at least one preset must exist.
        /// </summary>
        public override void Reset(bool sendMessages)
        {
            foreach (var preset in Presets)
            {
                preset.Reset(sendMessages, false);
            }

            updatePlots();

            ChangeCurrentPresetWithoutMessageBox(Presets[0]);
        }


        /// <summary>
        /// Writes every preset to the device in list order. For each preset it sends the meta
        /// frame, then the preset frame, each cut into 256-byte chunks, then the FIR coefficients
        /// of every input and output equalizer. Afterwards SaveDate is reset and the status
        /// recomputed, so the device counts as saved unless a preset changes later.
        /// </summary>
        public override void Send(IProgress<int> progressHandler)
        {
            var device = this;

            foreach (var p in device.Presets)
            {
                // Progress is the preset number as a share of the count, reported before that
                // preset is sent. With 8 presets it runs 12, 25, 38, 50, 62, 75, 88, 100, because
                // Convert.ToInt32 rounds halves to even.
                var percentProgress = Convert.ToInt32((double) p.Number / device.Presets.Count * 100);
                if (progressHandler != null)
                {
                    progressHandler.Report(percentProgress);
                }

                var beamMetaFrame = new BeamPresetMetaWrapper(device.NumberOfInputs);
                beamMetaFrame.fromPreset(p);
                var bytes = beamMetaFrame.toBytes();
                // The chunk count rounds up; for example, a 600-byte frame gives ceil(2.34) = 3
                // chunks, numbered 0 to 2 in the message. generateMessageHelper receives the whole
                // array and the chunk index.
                var length = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(bytes.Length / 256.0)));
                for (var i = 0; i < length; i++)
                {
                    var message = new Message(Message.MessageType.savePresetMeta, new object[] { p.Number, i },
                                              new object[] { GenerateMessageHelper.generateMessageHelper(bytes, i, true) });
                    device.sendMessage(message);
                }

                var beamFrame = new BeamPresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                beamFrame.fromPreset(p);
                bytes = beamFrame.toBytes();
                length = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(bytes.Length / 256.0)));
                for (var i = 0; i < length; i++)
                {
                    var message = new Message(Message.MessageType.savePreset, new object[] { p.Number, i },
                                              new object[] { GenerateMessageHelper.generateMessageHelper(bytes, i, true) });
                    device.sendMessage(message);
                }

                // FIR coefficients follow both frames as separate messages, one per equalizer,
                // each tagged with the preset number.
                foreach (var i in p.Inputs)
                {
                    i.Equalizer.sendFIRMessage(p.Number, false);
                }

                foreach (var o in p.Outputs)
                {
                    o.Equalizer.sendFIRMessage(p.Number, false);
                }
            }

            device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();
        }

        /// <summary>
        /// Writes every preset of the program to the device (see Send), then loads the current
        /// preset again and switches the LED timer back on, as MultiDevice does.
        /// </summary>
        public override void OverwriteDevice(IProgress<int> progressHandler)
        {
            Send(progressHandler);

            var message = new Message(Message.MessageType.loadPreset, new object[] { CurrentPreset.Number, 1 });
            sendMessage(message);

            message = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
            sendMessage(message);
        }

        /// <summary>
        /// Copies preset data from another BeamDevice slot by slot, then recomputes the output FIR
        /// coefficients. The loop length comes from the source, so the source must not hold more
        /// presets than this device. A device that is not a BeamDevice makes the cast null, and the
        /// loop throws.
        /// </summary>
        public override void Load(Device device)
        {
            var preset = device as BeamDevice;
            for (var i = 0; i < preset.Presets.Count; i++)
            {
                Presets[i].Load(preset.Presets[i], false);

                foreach (var o in Presets[i].Outputs)
                {
                    o.Equalizer.calcFIRCoefficients();
                }

                preset.UpdateOutputPlotSeries();
            }
        }

        /// <summary>
        /// Reads the whole device state back, in this order: device info with the current preset
        /// number; every preset (the current one in full, the others only name, date and note);
        /// network settings for Ethernet connections; standby settings; GPIO mode; auto power-on.
        /// Each request is sent and its single reply read before the next request, so replies are
        /// matched by order.
        /// </summary>
        public override void SynchronizeDevice(IProgress<int> progressHandler)
        {
            var device = this;
            var message = new Message(Message.MessageType.controlLEDTimer,
                                      new object[] { false }); //switch off LED's during communication
            device.sendMessage(message);


            // RefreshModificationDateActivated stays off for the whole read and is restored in the
            // finally block, on success and failure alike.
            device.RefreshModificationDateActivated = false;
            Exception error = null;
            try
            {
                // request device information
                message = new Message(Message.MessageType.requestDeviceInfos);
                string result;
                device.sendMessage(message, false);
                // A null reply, as when Communicator is missing, throws at Split and ends in the
                // catch. Splitting on both parentheses yields the number, the semicolon-separated
                // values and the semicolon-separated names.
                result = device.Communicator?.Receive();

                var pieces = result.Split('(', ')');
                var parameterNumber = Convert.ToInt32(pieces[0]);
                var parameterValues = pieces[1];
                var parameterNames = pieces[2];

                var parameterValuesSplitted = parameterValues.Split(';');
                var parameterNamesSplitted = parameterNames.Split(';');

                // The current preset number comes from the fourth name field and is 1-based. It
                // picks the preset synchronized in full, and below it becomes the index
                // currentPresetNumber - 1.
                var currentPresetNumber = Convert.ToInt32(parameterNamesSplitted[3]);

                // request preset infos

                foreach (var p in device.Presets)
                {
                    var percentProgress = Convert.ToInt32((double) p.Number / device.Presets.Count * 100);
                    if (progressHandler != null)
                    {
                        progressHandler.Report(percentProgress);
                    }

                    // Only the preset active on the device is read in full through
                    // SynchronizePreset; the others get only their header.
                    if (p.Number == currentPresetNumber)
                    {
                        device.SynchronizePreset(p);
                    }

                    else
                    {
                        message = new Message(Message.MessageType.requestPresetInfo, new object[] { p.Number });
                        device.sendMessage(message, false);
                        result = device.Communicator?.Receive();

                        pieces = result.Split('(', ')');
                        parameterNumber = Convert.ToInt32(pieces[0]);
                        parameterValues = pieces[1];
                        parameterNames = pieces[2];

                        parameterValuesSplitted = parameterValues.Split(';');
                        parameterNamesSplitted = parameterNames.Split(';');

                        // The header fields are written with SendMessagesActivated off, and it is
                        // switched back on right after. The date is parsed with the de-DE culture,
                        // which means day.month.year order.
                        device.SendMessagesActivated = false;
                        p.Name = parameterNamesSplitted[0].TrimEnd();
                        p.ModificationDate = DateTime.Parse((parameterNamesSplitted[1]),
                                                            CultureInfo.CreateSpecificCulture("de-DE"));
                        p.Note = parameterNamesSplitted[2].TrimEnd();
                        device.SendMessagesActivated = true;
                    }
                }

                // The index is the number minus one, so preset 3 is Presets[2]. The preset becomes
                // current without the dialog, because the device has just reported it as its
                // active preset.
                device.ChangeCurrentPresetWithoutMessageBox(device.Presets[currentPresetNumber - 1]);
                device.SelectedPreset = device.CurrentPreset;

                // Netzwerk-Einstellungen einlesen

                if (device.Communicator is EthernetCommunicator)
                {
                    // Network settings are requested only over Ethernet. The DHCP flag comes from
                    // the values part as 0 or 1; the five addresses come from the names part in
                    // the order MAC, IP, gateway, subnet mask, DNS.
                    var ethernetCommunicator = device.Communicator as EthernetCommunicator;
                    message = new Message(Message.MessageType.requestNetworkSettings);
                    device.sendMessage(message, false);
                    result = device.Communicator?.Receive();

                    pieces = result.Split('(', ')');
                    parameterNumber = Convert.ToInt32(pieces[0]);
                    parameterValues = pieces[1];
                    parameterNames = pieces[2];

                    parameterValuesSplitted = parameterValues.Split(';');
                    parameterNamesSplitted = parameterNames.Split(';');

                    ethernetCommunicator.DHCPMode = Convert.ToBoolean(Convert.ToInt16(parameterValuesSplitted[0]));
                    ethernetCommunicator.MACAddressByteArray =
                            TypeConvertions.StringToByteArrayFastest(parameterNamesSplitted[0]);
                    ethernetCommunicator.IPAddressByteArray = TypeConvertions.StringToByteArrayFastest(parameterNamesSplitted[1]);
                    ethernetCommunicator.GatewayAddressByteArray =
                            TypeConvertions.StringToByteArrayFastest(parameterNamesSplitted[2]);
                    ethernetCommunicator.SubnetMaskByteArray =
                            TypeConvertions.StringToByteArrayFastest(parameterNamesSplitted[3]);
                    ethernetCommunicator.DNSByteArray = TypeConvertions.StringToByteArrayFastest(parameterNamesSplitted[4]);
                }


                // Standby-Einstellungen einlesen

                message = new Message(Message.MessageType.requestStandbyModeSettings);
                device.sendMessage(message, false);
                result = device.Communicator?.Receive();

                pieces = result.Split('(', ')');
                parameterNumber = Convert.ToInt32(pieces[0]);
                parameterValues = pieces[1];
                parameterNames = pieces[2];

                parameterValuesSplitted = parameterValues.Split(';');
                parameterNamesSplitted = parameterNames.Split(';');

                device.SendMessagesActivated = false;
                // The standby flag is 0 or 1 in the values part. The sleep time in minutes and the
                // wake-up threshold come from the names part, and the threshold is parsed with
                // invariant culture so '.' is the decimal point.
                sleepTimer.IsActive = Convert.ToBoolean(Convert.ToInt16(parameterValuesSplitted[0]));
                sleepTimer.SleepTimeInMinutes = Convert.ToUInt16(parameterNamesSplitted[0]);
                sleepTimer.WakeupThresholdDecibels = Convert.ToDouble(parameterNamesSplitted[1],
                                                                      System.Globalization.CultureInfo.InvariantCulture);
                device.SendMessagesActivated = true;

                // GPIO-Modus einlesen
                message = new Message(Message.MessageType.requestGPIOModeSettings);
                device.sendMessage(message, false);
                result = device.Communicator?.Receive();

                pieces = result.Split('(', ')');
                parameterNumber = Convert.ToInt32(pieces[0]);
                parameterValues = pieces[1];
                parameterNames = pieces[2];

                parameterValuesSplitted = parameterValues.Split(';');
                parameterNamesSplitted = parameterNames.Split(';');

                device.SendMessagesActivated = false;
                // Enum.Parse takes the enum member's name. Text that is neither a member name nor
                // a number throws and lands in the catch.
                GpioMode = (GPIOModeEnum) Enum.Parse(typeof(GPIOModeEnum), parameterNamesSplitted[0]);
                device.SendMessagesActivated = true;

                // Startup-Einstellungen einlesen

                message = new Message(Message.MessageType.requestAutoPowerOnModeSettings);
                device.sendMessage(message, false);
                result = device.Communicator?.Receive();

                pieces = result.Split('(', ')');
                parameterNumber = Convert.ToInt32(pieces[0]);
                parameterValues = pieces[1];
                parameterNames = pieces[2];

                parameterValuesSplitted = parameterValues.Split(';');
                parameterNamesSplitted = parameterNames.Split(';');

                device.SendMessagesActivated = false;
                // The auto power-on flag is read as 0 or 1 from the names part, not from the
                // values part.
                AutoPowerOnMode = Convert.ToBoolean(Convert.ToInt16(parameterNamesSplitted[0]));
                device.SendMessagesActivated = true;
            }
            catch (Exception e)
            {
                // The exception is kept rather than rethrown here, so the cleanup and the LED
                // message below still run before it reaches the caller.
                error = e;
            }
            finally
            {
                // Restores both flags and clears IsBusy whether or not an error occurred, so a
                // failed read never leaves SendMessagesActivated switched off.
                device.SendMessagesActivated = true;
                device.RefreshModificationDateActivated = true;
                device.IsBusy = false;
            }

            // LEDs are switched back on after the finally block, so this happens on both success
            // and failure. After a failure the device does not count as saved, and the error goes
            // to the caller.
            message = new Message(Message.MessageType.controlLEDTimer,
                                  new object[] { true }); //switch LED's on because communication is finished
            device.sendMessage(message);
            if (error == null)
                device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();

            // The plots are refreshed even after a failure, from whatever state had been read up
            // to that point.
            device.UpdateInputPlot();
            device.UpdateOutputPlotSeries();
            device.updatePlots();
            if (error != null)
                throw error;
        }


        /// <summary>
        /// Like SynchronizeDevice, but it reads every preset in full through SynchronizePreset and
        /// nothing else. The same LED, flag, save-date and rethrow handling applies, and at the end
        /// it refreshes the input and output plots.
        /// </summary>
        public override void SynchronizeAllPresets(IProgress<int> progressHandler)
        {
            var device = this;
            var message = new Message(Message.MessageType.controlLEDTimer,
                                      new object[] { false }); //switch off LED's during communication
            device.sendMessage(message);


            device.RefreshModificationDateActivated = false;
            Exception error = null;
            try
            {
                foreach (var p in device.Presets)
                {
                    var percentProgress = Convert.ToInt32((double) p.Number / device.Presets.Count * 100);
                    if (progressHandler != null)
                    {
                        progressHandler.Report(percentProgress);
                    }

                    // Each preset is read in full. An exception stops the loop at that preset, and
                    // the presets after it stay unread.
                    device.SynchronizePreset(p);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                device.RefreshModificationDateActivated = true;
                device.IsBusy = false;
            }

            message = new Message(Message.MessageType.controlLEDTimer,
                                  new object[] { true }); //switch LED's on because communication is finished
            device.sendMessage(message);
            if (error == null)
                device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();

            device.UpdateInputPlot();
            device.UpdateOutputPlotSeries();
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Reads one preset's meta frame from the device and loads it into the preset, then
        /// recomputes the derived gains and delays and refreshes the filter data. Demo devices
        /// return at once without touching the preset.
        /// </summary>
        public override void SynchronizePreset(Preset preset)
        {
            var beamPreset = preset as BeamPreset;
            var device = this;
            if (device.IsDemo)
            {
                return;
            }

            try
            {
                var frameMeta = new BeamPresetMetaWrapper(device.NumberOfInputs);
                // The byte count comes from the frame object's size, so ReadBeamPresetMetaWrapper
                // knows how many 256-byte blocks to request and where to cut the result.
                var bytes = ReadBeamPresetMetaWrapper(beamPreset.Number, frameMeta.size());
                frameMeta.fromBytes(bytes);
                // Loading and the three recomputations that follow it (ADO gains, tilt delays,
                // opening delays, in that order) run with SendMessagesActivated off.
                device.SendMessagesActivated = false;
                frameMeta.load(beamPreset);
                beamPreset.updateADOGains();
                beamPreset.updateTiltAngleDelays();
                beamPreset.updateOpeningAngleDelays();
                device.SendMessagesActivated = true;

                //refresh FIR and IIR plots if used
                foreach (var input in beamPreset.Inputs)
                {
                    // Coefficients are requested for every input and output equalizer. Then
                    // transfer-function points are recomputed for the outputs and for each beam
                    // equalizer, whose FIR plot is marked consistent.
                    input.Equalizer.RequestFirCoefficients();
                }

                foreach (var output in beamPreset.Outputs)
                {
                    output.Equalizer.RequestFirCoefficients();
                }

                foreach (var output in beamPreset.Outputs)
                {
                    output.Equalizer.updateFirTransferFunctionPoints();
                }

                foreach (var beam in beamPreset.BeamParameters.Beams)
                {
                    beam.BeamEqualizer.updateFirTransferFunctionPoints();
                    beam.BeamEqualizer.IsFIRPlotInconsistent = false;
                }


                // The output plot series are refreshed here only in admin mode; the input plot is
                // refreshed always.
                if (mainViewModel.AdminMode)
                {
                    UpdateOutputPlotSeries();
                }


                UpdateInputPlot();
            }
            catch (Exception)
            {
                // Any failure switches messages back on before rethrowing, since they may have
                // been switched off above.
                device.SendMessagesActivated = true;
                throw;
            }
        }

        /// <summary>
        /// Reads a preset's meta frame in 256-byte blocks. Block i is requested with the preset
        /// number and i; the first name field of its reply is converted to bytes after spaces are
        /// replaced by '0', and the bytes are copied to offset i·256. The result is cut to size:
        /// size 600 reads 3 blocks into 768 bytes and returns the first 600.
        /// </summary>
        private byte[] ReadBeamPresetMetaWrapper(int presetNumber, int size)
        {
            var device = this;
            var length = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(size / 256.0))); // In Flash werden Datenblöcke von 256 Byte geschrieben
            // The buffer is rounded up to whole blocks so the last block can be copied in full.
            var bs = new byte[256 * length];
            var result = "";
            for (var i = 0; i < length; i++)
            {
                var message = new Message(Message.MessageType.requestPresetMeta, new object[] { presetNumber, i });
                device.sendMessage(message, false);

                var rec = device.Communicator?.Receive();
                result += rec;

                var pieces = rec.Split('(', ')');
                var parameterNumber = Convert.ToInt32(pieces[0]);
                var parameterValues = pieces[1];
                var parameterNames = pieces[2];

                var parameterValuesSplitted = parameterValues.Split(';');
                var parameterNamesSplitted = parameterNames.Split(';');

                // Index of the beginning of data block
                var pieceIndex = Convert.ToInt32(parameterValuesSplitted[0]);

                // Each reply must yield at least 256 bytes, because the loop below copies exactly
                // 256 from it.
                var tmp = TypeConvertions.StringToByteArrayFastest((parameterNamesSplitted[0]).Replace(' ', '0'));
                // copy 256 Byte sequentially into frame
                for (var j = 0; j < 256; j++)
                {
                    bs[i * 256 + j] = tmp[j];
                }
            }

            var frameBytes = new byte[size];
            // Array.Copy keeps only the first size bytes, dropping the padding of the last block.
            Array.Copy(bs, frameBytes, frameBytes.Length);

            return frameBytes;
        }


        /// <summary>
        /// Resets the device name and all presets locally, with messages off, and clears the
        /// message log on the UI thread. When a communicator exists it then writes every preset as
        /// Send does, reloads the current preset and switches the LEDs back on. Without a
        /// communicator only the local reset happens.
        /// </summary>
        public override void ResetAndSend(IProgress<int> progressHandler)
        {
            var device = this;

            // The device name goes back to the data sheet's type name.
            Name = DataSheet.DeviceType;
            // Messages stay off during the local reset, and the message log is emptied before they
            // are switched back on.
            device.SendMessagesActivated = false;

            device.Reset(true);
            // Invoke blocks until the UI thread has cleared the list, so the log is empty before
            // SendMessagesActivated is set again.
            Application.Current.Dispatcher.Invoke((Action) (() =>
                                                               {
                                                                   device.Messages.Clear();
                                                               }));

            device.SendMessagesActivated = true;

            // With no communicator nothing is sent, not even the LED messages, and SaveDate keeps
            // its old value.
            if (device.communicator != null)
            {
                var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                device.sendMessage(message); // switch LED's off to eliminate spikes
                foreach (var p in device.Presets)
                {
                    var percentProgress = Convert.ToInt32((double) p.Number / device.Presets.Count * 100);
                    if (progressHandler != null)
                    {
                        progressHandler.Report(percentProgress);
                    }

                    var beamMetaFrame = new BeamPresetMetaWrapper(device.NumberOfInputs);
                    beamMetaFrame.fromPreset(p);
                    var bytes = beamMetaFrame.toBytes();
                    var length = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(bytes.Length / 256.0)));
                    for (var i = 0; i < length; i++)
                    {
                        message = new Message(Message.MessageType.savePresetMeta, new object[] {p.Number, i},
                                              new object[] {
                                                      GenerateMessageHelper.generateMessageHelper(bytes, i, true)
                                              });
                        device.sendMessage(message);
                    }

                    var beamFrame = new BeamPresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                    beamFrame.fromPreset(p);
                    bytes = beamFrame.toBytes();
                    length = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(bytes.Length / 256.0)));
                    for (var i = 0; i < length; i++)
                    {
                        message = new Message(Message.MessageType.savePreset, new object[] {p.Number, i},
                                              new object[] {
                                                      GenerateMessageHelper.generateMessageHelper(bytes, i, true)
                                              });
                        device.sendMessage(message);
                    }

                    foreach (var i in p.Inputs)
                    {
                        i.Equalizer.sendFIRMessage(p.Number, false);
                    }

                    foreach (var o in p.Outputs)
                    {
                        o.Equalizer.sendFIRMessage(p.Number, false);
                    }
                }

                device.SaveDate = DateTime.Now;
                device.updateConnectionStatus();

                // The current preset is loaded again only after all presets are written, and only
                // then are the LEDs switched back on.
                message = new Message(Message.MessageType.loadPreset, new object[] {device.CurrentPreset.Number, 1});
                device.sendMessage(message); // load current preset again to eliminate spikes

                message = new Message(Message.MessageType.controlLEDTimer,
                                      new object[] { true }); // switch LED's on because communication is finished
                device.sendMessage(message);
            }
        }


        public override void CreateSpecificMessageString(Message message)
        {
        }

        /// <summary>
        /// Returns the outputs of the current preset only. initializePlots builds one plot series
        /// per entry.
        /// </summary>
        public override ObservableCollection<Output> GetOutputs()
        {
            return CurrentPreset.Outputs;
        }

        /// <summary>
        /// Fills BeamPlotFrequencyIndices from BeamPlotFrequencyIndex and simulationType.
        /// updatePlots calls it first, so the grid always uses bins that match the current
        /// settings.
        /// </summary>
        public void updateSimulationParameters()
        {
            switch (simulationType)
            {
                case SimulationTypeEnum.Single:
                    // Single: only entry 0 matters, because updateBeamSideViewPlot skips the other
                    // six frequencies in this mode.
                    BeamPlotFrequencyIndices = new[] { BeamPlotFrequencyIndex, 0, 0, 0, 0, 0, 0 };
                    break;

                case SimulationTypeEnum.SingleOct:
                case SimulationTypeEnum.ThirdOct:
                    // Band factor 2^(1/2b)/(2^(1/b) - 1) for a 1/b octave. For an octave it is
                    // 1.414/1 = 1.414. For a third octave, b = 3 gives 1.122/0.260 = 4.32.
                    var octaveWidth = Math.Pow(2, 1 / 2.0) / (Math.Pow(2, 1) - 1);
                    if (simulationType == SimulationTypeEnum.ThirdOct)
                    {
                        octaveWidth = Math.Pow(2, 1 / 6.0) / (Math.Pow(2, 1 / 3.0) - 1);
                    }

                    // Bin spacing between the seven simulated points. For an octave at 1000 Hz
                    // with 20 Hz bins: 1000/1.414/6/20 ≈ 5.9, rounded to 6. For a third octave at
                    // 1000 Hz: 1000/4.32/6/20 ≈ 1.9, rounded to 2.
                    var stepWidth =
                            Convert.ToInt16(Math.Round(
                                                       beamPlotFrequency / octaveWidth / (frequencySimulationCount - 1) /
                                                       FrequencyStepSize));
                    // Seven bins centred on the centre bin: index - 3·step + j·step for j = 0 to
                    // 6, since floor(7/2) = 3. Centre 49 with step 6 gives 31, 37, 43, 49, 55, 61,
                    // 67. Bins below 0 are clamped to 0 and bins past the table to its last index,
                    // so near the ends entries can repeat. When stepWidth rounds to 0, as for 200
                    // Hz in ThirdOct (200/4.32/6/20 ≈ 0.39), all seven equal the centre bin.
                    for (var j = 0; j < frequencySimulationCount; j++)
                    {
                        if (BeamPlotFrequencyIndex - Convert.ToInt16(Math.Floor(frequencySimulationCount / 2.0)) * stepWidth + stepWidth * j < 0)
                        {
                            BeamPlotFrequencyIndices[j] = 0;
                        }

                        else if (BeamPlotFrequencyIndex - Convert.ToInt16(Math.Floor(frequencySimulationCount / 2.0)) * stepWidth +
                                 stepWidth * j >=
                                 loudspeakerCharacteristics.FrequencyBins.Length)
                        {
                            BeamPlotFrequencyIndices[j] = loudspeakerCharacteristics.FrequencyBins.Length - 1;
                        }

                        else
                        {
                            BeamPlotFrequencyIndices[j] = BeamPlotFrequencyIndex - Convert.ToInt16(Math.Floor(frequencySimulationCount / 2.0)) * stepWidth +
                                                        stepWidth * j;
                        }
                    }

                    break;

                case SimulationTypeEnum.Broadband:
                    // Broadband: seven fixed frequencies, one per entry, each mapped to its
                    // closest bin. The centre frequency plays no part here.
                    double[] broadbandFrequencies = { 250, 500, 1000, 2000, 4000, 8000, 16000 };
                    for (var i = 0; i < frequencySimulationCount; i++)
                    {
                        BeamPlotFrequencyIndices[i] = LandeBex.Utilities.Extensions.FindClosestIndex<double, double>(
                                                                                                                broadbandFrequencies[
                                                                                                                        i],
                                                                                                                loudspeakerCharacteristics.FrequencyBins,
                                                                                                                (target,
                                                                                                                 element) =>
                                                                                                                Math.Abs(
                                                                                                                         target -
                                                                                                                         element),
                                                                                                                null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Computes the driver positions for the current preset, then the complex pressure sum over
        /// all drivers on a 0.1 m grid for each simulated bin, then the level in dB per grid point
        /// into gridAmplitude. It also computes the geometry of the enclosure, the tilt line and
        /// the beam rays. Nothing is drawn here; the three plot builders read these fields.
        /// </summary>
        public void updateBeamSideViewPlot()
        {
            var beamParameters = CurrentPreset.BeamParameters;
            var mechanicalParameters = CurrentPreset.MechanicalParameters;
            var audienceParameters = CurrentPreset.AudienceParameters;
            var beamDataSheet = DataSheet as BeamDataSheet;

            // The tilt is negated on conversion. With Sign 1 and a positive TiltAngle, each driver
            // further up the column sits at a smaller x, and the tilt line rises toward larger x.
            var tiltAngle = -Angles.degreeToRadian(mechanicalParameters.TiltAngle);

            // The reference point of the column: with Sign 1 it is the driver
            // DistanceFromBottomToFirstLoudspeaker above the bottom end along the tilted axis, and
            // Sign -1 mirrors it to the top end. For example, tilt 0, Sign 1, centre y 3 m, height
            // 2 m and offset 0.1 m give y = 3 - (1 - 0.1) = 2.1 m.
            var acousticCenterPointX = mechanicalParameters.XPositionCenter -
                                       mechanicalParameters.Sign * Math.Sin(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                               beamDataSheet.DistanceFromBottomToFirstLoudspeaker);
            var acousticCenterPointY = mechanicalParameters.YPositionCenter -
                                       mechanicalParameters.Sign * Math.Cos(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                               beamDataSheet.DistanceFromBottomToFirstLoudspeaker);

            // Sized from the data sheet's output count. The preset must have at least as many
            // outputs, since output k is read for position k.
            loudspeakerPositions = new Point[DataSheet.NumberOfOutputs];
            var currentLoudspeakerPointX = acousticCenterPointX;
            var currentLoudspeakerPointY = acousticCenterPointY;

            var deltaX = Math.Sin(tiltAngle) *
                         beamDataSheet.SpeakerSpacing;
            var deltaY = Math.Cos(tiltAngle) *
                         beamDataSheet.SpeakerSpacing;

            // Driver i steps away from the reference point along the column and is stored at index
            // N-1-i. With 16 drivers 0.1 m apart and the values above, position[15].Y = 2.1 and
            // position[0].Y = 2.1 + 15·0.1 = 3.6.
            for (var i = 0; i < DataSheet.NumberOfOutputs; i++)
            {
                loudspeakerPositions[DataSheet.NumberOfOutputs - 1 - i].X = currentLoudspeakerPointX +
                                                                            mechanicalParameters.Sign * i * deltaX;
                loudspeakerPositions[DataSheet.NumberOfOutputs - 1 - i].Y = currentLoudspeakerPointY +
                                                                            mechanicalParameters.Sign * i * deltaY;
            }

            // The grid includes both edges, so a depth of 20 m gives ceil(20/0.1) + 1 = 201
            // columns. The heat map spreads them over 0 to Depth with cell centres on the points.
            var xLength = (int) Math.Ceiling(audienceParameters.Depth / xStepsize) + 1;
            var yLength = (int) Math.Ceiling(audienceParameters.Height / yStepsize) + 1;
            // Complex sums are kept per simulated bin so that non-Single modes can average
            // magnitudes across bins afterwards. gridAmplitude is allocated fresh on each call.
            var gridBeamComplex = new Complex[frequencySimulationCount, xLength, yLength];
            gridAmplitude = new double[xLength, yLength];

            var transferFuncValues = new Complex[DataSheet.NumberOfOutputs];

            for (var freqIndex = 0; freqIndex < frequencySimulationCount; freqIndex++)
            {
                // The equalizer response of each output at this bin is computed once per bin and
                // reused for every grid point.
                for (var k = 0; k < DataSheet.NumberOfOutputs; k++)
                {
                    transferFuncValues[k] = transferFuncValue(k,
                                                              loudspeakerCharacteristics.FrequencyBins[
                                                                      BeamPlotFrequencyIndices[freqIndex]]);
                }
                // In Single mode only bin 0 is simulated; slices 1 to 6 of the complex grid stay
                // zero and are never read.
                if (freqIndex > 0 && SimulationType == SimulationTypeEnum.Single) 
                {
                    continue;
                }
                // Berechne an jedem Punkt im Raum
                for (var i = 0; i < xLength; i++)
                {
                    // x and y are grid coordinates in metres from the plot origin.
                    var x = i * xStepsize;
                    for (var j = 0; j < yLength; j++)
                    {
                        var y = j * yStepsize;
                        for (var k = 0; k < DataSheet.NumberOfOutputs; k++)
                        {
                            // Abstand zum Lautsprecher
                            var xDelta = x - loudspeakerPositions[k].X;
                            var yDelta = y - loudspeakerPositions[k].Y;
                            var r = Math.Sqrt(Math.Pow(xDelta, 2) + Math.Pow(yDelta, 2));
                            // A grid point exactly on a driver would divide by zero in the
                            // amplitude and in the acos argument, so 1 cm is used instead.
                            if (r == 0)
                            {
                                r = 0.01;
                            }

                            // Level des Lautsprechers in Pascal
                            var level = Math.Pow(10,
                                                 CurrentPreset.Outputs[k].Level /
                                                 20);

                            // Richtungswinkel Phi
                            double angle;
                            // Direction from the driver to the point in degrees. acos gives 0 to
                            // 180 from the +x axis, and points above the driver are mirrored to
                            // 180 to 360. Subtracting 180 and adding the tilt gives the table
                            // angle: a point level in front (xDelta > 0, yDelta = 0) gives -180 +
                            // tilt, which interpolateDirectivityValue wraps to 180 + tilt, and a
                            // point straight above gives 90 + tilt.
                            if (yDelta > 0)
                            {
                                angle = 360 - Angles.radianToDegree(Math.Acos(xDelta / r));
                            }
                            else
                            {
                                angle = Angles.radianToDegree(Math.Acos(xDelta / r));
                            }

                            angle -= 180;
                            angle += CurrentPreset.MechanicalParameters.TiltAngle;

                            // Phasenverschiebung wegen Weg- und Schallgeschwindigkeitunterschied
                            var phase = 2 * Math.PI * loudspeakerCharacteristics.FrequencyBins[
                                                BeamPlotFrequencyIndices[freqIndex]] *
                                        (r / NaturalConstants.SpeedOfSound +
                                         CurrentPreset.Outputs[k].Delay /
                                         1000);

                            // The phase combines travel time r/c with the output delay in ms; at
                            // 1000 Hz with r = c·0.01 s and no delay it is 2π·1000·0.01 = 20π. The
                            // amplitude is the output level in linear scale (-6 dB gives
                            // 10^(-6/20) ≈ 0.50), times the air absorption factor for distance r,
                            // divided by r.
                            var amplitude = (level *
                                             airAbsorption(r,
                                                           BeamPlotFrequencyIndices[freqIndex]) / r);

                            Complex directivity = interpolateDirectivityValue(angle, loudspeakerCharacteristics.Directivity,
                                                                              BeamPlotFrequencyIndices[freqIndex]);
                            Complex sensitivity = loudspeakerCharacteristics.Sensitivity[
                                BeamPlotFrequencyIndices[freqIndex]];
                            // A phase-reversed output enters the sum negated. Each term multiplies
                            // the directivity in this direction, the sensitivity at the bin, the
                            // output's equalizer response and the propagation phasor. The terms of
                            // all drivers add as complex pressures, so they can cancel.
                            var factor = CurrentPreset.Outputs[k].PhaseReversed ? -1 : 1;
                            gridBeamComplex[freqIndex, i, j] += factor * directivity * sensitivity * transferFuncValues[k] * Complex.FromPolarCoordinates(amplitude, phase);
                        }
                    }
                }
            }

            // average over all frequencies
            for (var i = 0; i < xLength; i++)
            {
                for (var j = 0; j < yLength; j++)
                {
                    double sum = 0;
                    // Non-Single modes average the seven magnitudes in linear scale before taking
                    // 20·log10, then add SpeakerSensitivity and round to 0.1 dB. Magnitudes that
                    // sum to 7, for example, give 20·log10(1) = 0 dB plus the sensitivity.
                    if (SimulationType != SimulationTypeEnum.Single)
                    {
                        for (var freqIndex = 0; freqIndex < frequencySimulationCount; freqIndex++)
                        {
                            sum += gridBeamComplex[freqIndex, i, j].Magnitude;
                        }

                        gridAmplitude[i, j] = Math.Round(20 * Math.Log10(sum / frequencySimulationCount) + ((DataSheet as BeamDataSheet).SpeakerSensitivity), 1);
                    }
                    else
                    {
                        // Single mode uses bin 0 alone. A magnitude of exactly 0 gives negative
                        // infinity dB.
                        sum = gridBeamComplex[0, i, j].Magnitude;
                        gridAmplitude[i, j] = Math.Round(20 * Math.Log10(sum) + ((DataSheet as BeamDataSheet).SpeakerSensitivity), 1);
                    } 
                }

            }

            //In-Motion
            var mPointAx = mechanicalParameters.XPositionCenter -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            // The enclosure corners are rotated by the tilt about the centre. At tilt 0 with Sign
            // 1, A = (x - depth/2, y - height/2), B = (x - depth/2, y + height/2), C = (x +
            // depth/2, y + height/2) and D = (x + depth/2, y - height/2).
            var mPointAy = mechanicalParameters.YPositionCenter +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            var mPointBx = mechanicalParameters.XPositionCenter -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            var mPointBy = mechanicalParameters.YPositionCenter +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            var mPointCx = mechanicalParameters.XPositionCenter +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            var mPointCy = mechanicalParameters.YPositionCenter -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            var mPointDx = mechanicalParameters.XPositionCenter +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            var mPointDy = mechanicalParameters.YPositionCenter -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            loudspeakerCornerPoints = new List<Point>
                                      {
                                              new Point(mPointAx, mPointAy),
                                              new Point(mPointBx, mPointBy),
                                              new Point(mPointCx, mPointCy),
                                              new Point(mPointDx, mPointDy)
                                      };


            //Out-of-Motion
            var ePointAx = mechanicalParameters.XPositionCenter -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            // The electronics strip shares corners A and D with the enclosure. B and C sit
            // height/2 - DistanceFromBottomToFirstLoudspeaker + SpeakerSpacing from the centre, so
            // at tilt 0 the strip reaches from the bottom edge up to offset minus spacing; for
            // example 0.3 - 0.1 = 0.2 m.
            var ePointAy = mechanicalParameters.YPositionCenter +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            var ePointBx = mechanicalParameters.XPositionCenter -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                   beamDataSheet.DistanceFromBottomToFirstLoudspeaker + beamDataSheet.SpeakerSpacing);
            var ePointBy = mechanicalParameters.YPositionCenter +
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                   beamDataSheet.DistanceFromBottomToFirstLoudspeaker + beamDataSheet.SpeakerSpacing);

            var ePointCx = mechanicalParameters.XPositionCenter +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                   beamDataSheet.DistanceFromBottomToFirstLoudspeaker + beamDataSheet.SpeakerSpacing);
            var ePointCy = mechanicalParameters.YPositionCenter -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * (beamDataSheet.EnclosureHeight / 2 -
                                   beamDataSheet.DistanceFromBottomToFirstLoudspeaker + beamDataSheet.SpeakerSpacing);

            var ePointDx = mechanicalParameters.XPositionCenter +
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2;
            var ePointDy = mechanicalParameters.YPositionCenter -
                           mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureDepth / 2 -
                           mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2;

            electronicsCornerPoints = new List<Point>
                                      {
                                              new Point(ePointAx, ePointAy),
                                              new Point(ePointBx, ePointBy),
                                              new Point(ePointCx, ePointCy),
                                              new Point(ePointDx, ePointDy)
                                      };

            // Beam Center
            var acousticCenterX =
                    (mechanicalParameters.XPositionCenter -
                     mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.EnclosureHeight / 2 +
                     mechanicalParameters.Sign * Math.Sin(tiltAngle) * beamDataSheet.DistanceFromBottomToFirstLoudspeaker +
                     mechanicalParameters.Sign * Math.Sin(tiltAngle) * (DataSheet.NumberOfOutputs - 1) / 2 *
                     beamDataSheet.SpeakerSpacing);
            // The column midpoint: the reference offset plus (N-1)/2 spacings along the tilted
            // axis. The product is evaluated in double from the left, so (N-1)/2 is not truncated;
            // 16 drivers give 7.5 spacings, the midpoint between position[15] and position[0].
            var acousticCenterY =
                    (mechanicalParameters.YPositionCenter -
                     mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.EnclosureHeight / 2 +
                     mechanicalParameters.Sign * Math.Cos(tiltAngle) * beamDataSheet.DistanceFromBottomToFirstLoudspeaker +
                     mechanicalParameters.Sign * Math.Cos(tiltAngle) * (DataSheet.NumberOfOutputs - 1) / 2 *
                     beamDataSheet.SpeakerSpacing);
            acousticCenter = new Point(acousticCenterX, acousticCenterY);


            // Every ray and the listening-height line are made 200 m long, and the axes clip them
            // to the visible area.
            var listeningHeightLength = 200;
            listeningHeightEndpoint = new Point(listeningHeightLength, audienceParameters.ListeningHeight);

            // Verkippungswinkel
            var tiltAngleEndPointDist = listeningHeightLength;
            var tiltAngleEndPointX = acousticCenterX + Math.Cos(tiltAngle) * tiltAngleEndPointDist;
            var tiltAngleEndPointY = acousticCenterY - Math.Sin(tiltAngle) * tiltAngleEndPointDist;
            tiltAngleEndPoint = new Point(tiltAngleEndPointX, tiltAngleEndPointY);

            // Where the rays start depends on the beam count. One beam starts at the column
            // midpoint; with several beams, each starts at the centre of its own equal section of
            // the column. For any count other than 1 to 4 nothing is computed.
            switch (beamParameters.Beams.Count)
            {
                case 0:

                    break;

                case 1:
                    // The single beam starts at the midpoint, and its ray runs at the beam angle
                    // plus the tilt.
                    beamAngle1StartPoint = new Point(acousticCenter.X, acousticCenter.Y);
                    var beamAngle1 = -Angles.degreeToRadian(beamParameters.Beams[0].Angle +
                                                          mechanicalParameters.TiltAngle);
                    var beamAngle1EndPointX = beamAngle1StartPoint.X + Math.Cos(beamAngle1) * listeningHeightLength;
                    var beamAngle1EndPointY = beamAngle1StartPoint.Y - Math.Sin(beamAngle1) * listeningHeightLength;
                    beamAngle1EndPoint = new Point(beamAngle1EndPointX, beamAngle1EndPointY);

                    beamOpeningAngle1TopStartPoint = new Point(acousticCenter.X, acousticCenter.Y);
                    beamOpeningAngle1BottomStartPoint = new Point(acousticCenter.X, acousticCenter.Y);
                    // The edge rays sit at the beam angle minus and plus half of
                    // OpeningAngleDelay, both shifted by the tilt; beam angle 0, tilt 0 and a
                    // value of 20 give rays at -10° and +10°. Each end point is start + 200·(cos
                    // a, -sin a), with a the negated angle in radians, so positive angles raise
                    // the end point.
                    var beamOpeningAngle1Top = -Angles.degreeToRadian(-beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                    beamParameters.Beams[0].Angle +
                                                                    mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1TopEndPointX = beamOpeningAngle1TopStartPoint.X +
                                                        Math.Cos(beamOpeningAngle1Top) * listeningHeightLength;
                    var beamOpeningAngle1TopEndPointY = beamOpeningAngle1TopStartPoint.Y -
                                                        Math.Sin(beamOpeningAngle1Top) * listeningHeightLength;
                    beamOpeningAngle1TopEndPoint =
                            new Point(beamOpeningAngle1TopEndPointX, beamOpeningAngle1TopEndPointY);

                    var beamOpeningAngle1Bottom = -Angles.degreeToRadian(beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                       beamParameters.Beams[0].Angle +
                                                                       mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1BottomEndPointX = beamOpeningAngle1BottomStartPoint.X +
                                                           Math.Cos(beamOpeningAngle1Bottom) * listeningHeightLength;
                    var beamOpeningAngle1BottomEndPointY = beamOpeningAngle1BottomStartPoint.Y -
                                                           Math.Sin(beamOpeningAngle1Bottom) * listeningHeightLength;
                    beamOpeningAngle1BottomEndPoint = new Point(beamOpeningAngle1BottomEndPointX,
                                                                beamOpeningAngle1BottomEndPointY);
                    break;
                case 2:
                    // Two beams: each starts at N/2/2 spacings from the midpoint, the centre of
                    // its half, and the product is evaluated in double, so 16 drivers give 4
                    // spacings. Beam 1 is offset in the +sin, +cos direction of the tilt, which is
                    // upward at tilt 0, and beam 2 the other way.
                    var beamAngle1OffsetX = acousticCenter.X + Math.Sin(tiltAngle) * DataSheet.NumberOfOutputs /
                                            beamParameters.Beams.Count / 2 * beamDataSheet.SpeakerSpacing;
                    var beamAngle1OffsetY = acousticCenter.Y + Math.Cos(tiltAngle) * DataSheet.NumberOfOutputs /
                                            beamParameters.Beams.Count / 2 * beamDataSheet.SpeakerSpacing;

                    beamAngle1StartPoint = new Point(beamAngle1OffsetX, beamAngle1OffsetY);

                    var beamAngle1_1 = -Angles.degreeToRadian(beamParameters.Beams[0].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle1_1EndPointX = beamAngle1StartPoint.X + Math.Cos(beamAngle1_1) * listeningHeightLength;
                    var beamAngle1_1EndPointY = beamAngle1StartPoint.Y - Math.Sin(beamAngle1_1) * listeningHeightLength;
                    beamAngle1EndPoint = new Point(beamAngle1_1EndPointX, beamAngle1_1EndPointY);

                    beamOpeningAngle1TopStartPoint = new Point(beamAngle1OffsetX, beamAngle1OffsetY);
                    beamOpeningAngle1BottomStartPoint = new Point(beamAngle1OffsetX, beamAngle1OffsetY);
                    var beamOpeningAngle1_1Top = -Angles.degreeToRadian(-beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[0].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_1TopEndPointX = beamOpeningAngle1TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle1_1Top) * listeningHeightLength;
                    var beamOpeningAngle1_1TopEndPointY = beamOpeningAngle1TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle1_1Top) * listeningHeightLength;
                    beamOpeningAngle1TopEndPoint =
                            new Point(beamOpeningAngle1_1TopEndPointX, beamOpeningAngle1_1TopEndPointY);

                    var beamOpeningAngle1_1Bottom = -Angles.degreeToRadian(beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[0].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_1BottomEndPointX = beamOpeningAngle1BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle1_1Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle1_1BottomEndPointY = beamOpeningAngle1BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle1_1Bottom) * listeningHeightLength;
                    beamOpeningAngle1BottomEndPoint = new Point(beamOpeningAngle1_1BottomEndPointX,
                                                                beamOpeningAngle1_1BottomEndPointY);

                    var beamAngle2OffsetX = acousticCenter.X - Math.Sin(tiltAngle) * DataSheet.NumberOfOutputs /
                                            beamParameters.Beams.Count / 2 * beamDataSheet.SpeakerSpacing;
                    var beamAngle2OffsetY = acousticCenter.Y - Math.Cos(tiltAngle) * DataSheet.NumberOfOutputs /
                                            beamParameters.Beams.Count / 2 * beamDataSheet.SpeakerSpacing;

                    beamAngle2StartPoint = new Point(beamAngle2OffsetX, beamAngle2OffsetY);

                    var beamAngle2_2 = -Angles.degreeToRadian(beamParameters.Beams[1].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle2_2EndPointX = beamAngle2StartPoint.X + Math.Cos(beamAngle2_2) * listeningHeightLength;
                    var beamAngle2_2EndPointY = beamAngle2StartPoint.Y - Math.Sin(beamAngle2_2) * listeningHeightLength;
                    beamAngle2EndPoint = new Point(beamAngle2_2EndPointX, beamAngle2_2EndPointY);

                    beamOpeningAngle2TopStartPoint = new Point(beamAngle2OffsetX, beamAngle2OffsetY);
                    beamOpeningAngle2BottomStartPoint = new Point(beamAngle2OffsetX, beamAngle2OffsetY);
                    var beamOpeningAngle2_2Top = -Angles.degreeToRadian(-beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[1].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_2TopEndPointX = beamOpeningAngle2TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle2_2Top) * listeningHeightLength;
                    var beamOpeningAngle2_2TopEndPointY = beamOpeningAngle2TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle2_2Top) * listeningHeightLength;
                    beamOpeningAngle2TopEndPoint =
                            new Point(beamOpeningAngle2_2TopEndPointX, beamOpeningAngle2_2TopEndPointY);

                    var beamOpeningAngle2_2Bottom = -Angles.degreeToRadian(beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[1].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_2BottomEndPointX = beamOpeningAngle2BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle2_2Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle2_2BottomEndPointY = beamOpeningAngle2BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle2_2Bottom) * listeningHeightLength;
                    beamOpeningAngle2BottomEndPoint = new Point(beamOpeningAngle2_2BottomEndPointX,
                                                                beamOpeningAngle2_2BottomEndPointY);


                    break;

                case 3:
                    // Three beams: the outer beams start ceil(N/3) spacings from the midpoint and
                    // beam 2 at the midpoint; 16 drivers give ceil(5.33) = 6 spacings.
                    var beamAngle1_3OffsetX = acousticCenter.X +
                                              Math.Sin(tiltAngle) *
                                              Math.Ceiling((double) DataSheet.NumberOfOutputs / beamParameters.Beams.Count) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle1_3OffsetY = acousticCenter.Y +
                                              Math.Cos(tiltAngle) *
                                              Math.Ceiling((double) DataSheet.NumberOfOutputs / beamParameters.Beams.Count) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle1StartPoint =
                            new Point(beamAngle1_3OffsetX,
                                      beamAngle1_3OffsetY);

                    var beamAngle1_3 = -Angles.degreeToRadian(beamParameters.Beams[0].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle1_3EndPointX = beamAngle1StartPoint.X + Math.Cos(beamAngle1_3) * listeningHeightLength;
                    var beamAngle1_3EndPointY = beamAngle1StartPoint.Y - Math.Sin(beamAngle1_3) * listeningHeightLength;
                    beamAngle1EndPoint = new Point(beamAngle1_3EndPointX, beamAngle1_3EndPointY);

                    beamOpeningAngle1TopStartPoint = new Point(beamAngle1_3OffsetX, beamAngle1_3OffsetY);
                    beamOpeningAngle1BottomStartPoint = new Point(beamAngle1_3OffsetX, beamAngle1_3OffsetY);
                    var beamOpeningAngle1_3Top = -Angles.degreeToRadian(-beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[0].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_3TopEndPointX = beamOpeningAngle1TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle1_3Top) * listeningHeightLength;
                    var beamOpeningAngle1_3TopEndPointY = beamOpeningAngle1TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle1_3Top) * listeningHeightLength;
                    beamOpeningAngle1TopEndPoint =
                            new Point(beamOpeningAngle1_3TopEndPointX, beamOpeningAngle1_3TopEndPointY);

                    var beamOpeningAngle1_3Bottom = -Angles.degreeToRadian(beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[0].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_3BottomEndPointX = beamOpeningAngle1BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle1_3Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle1_3BottomEndPointY = beamOpeningAngle1BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle1_3Bottom) * listeningHeightLength;
                    beamOpeningAngle1BottomEndPoint = new Point(beamOpeningAngle1_3BottomEndPointX,
                                                                beamOpeningAngle1_3BottomEndPointY);

                    // The middle of three beams starts at the midpoint itself.
                    var beamAngle2_3OffsetX = acousticCenter.X;
                    var beamAngle2_3OffsetY = acousticCenter.Y;

                    beamAngle2StartPoint = new Point(beamAngle2_3OffsetX, beamAngle2_3OffsetY);

                    var beamAngle2_3 = -Angles.degreeToRadian(beamParameters.Beams[1].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle2_3EndPointX = beamAngle2StartPoint.X + Math.Cos(beamAngle2_3) * listeningHeightLength;
                    var beamAngle2_3EndPointY = beamAngle2StartPoint.Y - Math.Sin(beamAngle2_3) * listeningHeightLength;
                    beamAngle2EndPoint = new Point(beamAngle2_3EndPointX, beamAngle2_3EndPointY);

                    beamOpeningAngle2TopStartPoint = new Point(beamAngle2_3OffsetX, beamAngle2_3OffsetY);
                    beamOpeningAngle2BottomStartPoint = new Point(beamAngle2_3OffsetX, beamAngle2_3OffsetY);
                    var beamOpeningAngle2_3Top = -Angles.degreeToRadian(-beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[1].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_3TopEndPointX = beamOpeningAngle2TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle2_3Top) * listeningHeightLength;
                    var beamOpeningAngle2_3TopEndPointY = beamOpeningAngle2TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle2_3Top) * listeningHeightLength;
                    beamOpeningAngle2TopEndPoint =
                            new Point(beamOpeningAngle2_3TopEndPointX, beamOpeningAngle2_3TopEndPointY);

                    var beamOpeningAngle2_3Bottom = -Angles.degreeToRadian(beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[1].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_3BottomEndPointX = beamOpeningAngle2BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle2_3Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle2_3BottomEndPointY = beamOpeningAngle2BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle2_3Bottom) * listeningHeightLength;
                    beamOpeningAngle2BottomEndPoint = new Point(beamOpeningAngle2_3BottomEndPointX,
                                                                beamOpeningAngle2_3BottomEndPointY);

                    var beamAngle3_3OffsetX = acousticCenter.X -
                                              Math.Sin(tiltAngle) *
                                              Math.Ceiling((double) DataSheet.NumberOfOutputs / beamParameters.Beams.Count) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle3_3OffsetY = acousticCenter.Y -
                                              Math.Cos(tiltAngle) *
                                              Math.Ceiling((double) DataSheet.NumberOfOutputs / beamParameters.Beams.Count) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle3StartPoint =
                            new Point(beamAngle3_3OffsetX,
                                      beamAngle3_3OffsetY);

                    var beamAngle3_3 = -Angles.degreeToRadian(beamParameters.Beams[2].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle3_3EndPointX = beamAngle3StartPoint.X + Math.Cos(beamAngle3_3) * listeningHeightLength;
                    var beamAngle3_3EndPointY = beamAngle3StartPoint.Y - Math.Sin(beamAngle3_3) * listeningHeightLength;
                    beamAngle3EndPoint = new Point(beamAngle3_3EndPointX, beamAngle3_3EndPointY);

                    beamOpeningAngle3TopStartPoint = new Point(beamAngle3_3OffsetX, beamAngle3_3OffsetY);
                    beamOpeningAngle3BottomStartPoint = new Point(beamAngle3_3OffsetX, beamAngle3_3OffsetY);
                    var beamOpeningAngle3_3Top = -Angles.degreeToRadian(-beamParameters.Beams[2].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[2].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle3_3TopEndPointX = beamOpeningAngle3TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle3_3Top) * listeningHeightLength;
                    var beamOpeningAngle3_3TopEndPointY = beamOpeningAngle3TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle3_3Top) * listeningHeightLength;
                    beamOpeningAngle3TopEndPoint =
                            new Point(beamOpeningAngle3_3TopEndPointX, beamOpeningAngle3_3TopEndPointY);

                    var beamOpeningAngle3_3Bottom = -Angles.degreeToRadian(beamParameters.Beams[2].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[2].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle3_3BottomEndPointX = beamOpeningAngle3BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle3_3Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle3_3BottomEndPointY = beamOpeningAngle3BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle3_3Bottom) * listeningHeightLength;
                    beamOpeningAngle3BottomEndPoint = new Point(beamOpeningAngle3_3BottomEndPointX,
                                                                beamOpeningAngle3_3BottomEndPointY);

                    break;

                case 4:
                    // Four beams: the outer offset N/4 + N/4/2 is computed with integer division
                    // inside the parentheses, so 16 drivers give 4 + 2 = 6 spacings, and 18
                    // drivers give the same, since 18/4 = 4.
                    var beamAngle1_4OffsetX = acousticCenter.X +
                                              Math.Sin(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count +
                                               DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle1_4OffsetY = acousticCenter.Y +
                                              Math.Cos(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count +
                                               DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle1StartPoint =
                            new Point(beamAngle1_4OffsetX,
                                      beamAngle1_4OffsetY);

                    var beamAngle1_4 = -Angles.degreeToRadian(beamParameters.Beams[0].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle1_4EndPointX = beamAngle1StartPoint.X + Math.Cos(beamAngle1_4) * listeningHeightLength;
                    var beamAngle1_4EndPointY = beamAngle1StartPoint.Y - Math.Sin(beamAngle1_4) * listeningHeightLength;
                    beamAngle1EndPoint = new Point(beamAngle1_4EndPointX, beamAngle1_4EndPointY);

                    beamOpeningAngle1TopStartPoint = new Point(beamAngle1_4OffsetX, beamAngle1_4OffsetY);
                    beamOpeningAngle1BottomStartPoint = new Point(beamAngle1_4OffsetX, beamAngle1_4OffsetY);
                    var beamOpeningAngle1_4Top = -Angles.degreeToRadian(-beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[0].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_4TopEndPointX = beamOpeningAngle1TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle1_4Top) * listeningHeightLength;
                    var beamOpeningAngle1_4TopEndPointY = beamOpeningAngle1TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle1_4Top) * listeningHeightLength;
                    beamOpeningAngle1TopEndPoint =
                            new Point(beamOpeningAngle1_4TopEndPointX, beamOpeningAngle1_4TopEndPointY);

                    var beamOpeningAngle1_4Bottom = -Angles.degreeToRadian(beamParameters.Beams[0].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[0].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle1_4BottomEndPointX = beamOpeningAngle1BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle1_4Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle1_4BottomEndPointY = beamOpeningAngle1BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle1_4Bottom) * listeningHeightLength;
                    beamOpeningAngle1BottomEndPoint = new Point(beamOpeningAngle1_4BottomEndPointX,
                                                                beamOpeningAngle1_4BottomEndPointY);

                    // The inner two of four beams start N/4/2 spacings on either side of the
                    // midpoint, again with integer division; 16 drivers give 2.
                    var beamAngle2_4OffsetX = acousticCenter.X +
                                              Math.Sin(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle2_4OffsetY = acousticCenter.Y +
                                              Math.Cos(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle2StartPoint = new Point(beamAngle2_4OffsetX, beamAngle2_4OffsetY);

                    var beamAngle2_4 = -Angles.degreeToRadian(beamParameters.Beams[1].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle2_4EndPointX = beamAngle2StartPoint.X + Math.Cos(beamAngle2_4) * listeningHeightLength;
                    var beamAngle2_4EndPointY = beamAngle2StartPoint.Y - Math.Sin(beamAngle2_4) * listeningHeightLength;
                    beamAngle2EndPoint = new Point(beamAngle2_4EndPointX, beamAngle2_4EndPointY);

                    beamOpeningAngle2TopStartPoint = new Point(beamAngle2_4OffsetX, beamAngle2_4OffsetY);
                    beamOpeningAngle2BottomStartPoint = new Point(beamAngle2_4OffsetX, beamAngle2_4OffsetY);
                    var beamOpeningAngle2_4Top = -Angles.degreeToRadian(-beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[1].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_4TopEndPointX = beamOpeningAngle2TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle2_4Top) * listeningHeightLength;
                    var beamOpeningAngle2_4TopEndPointY = beamOpeningAngle2TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle2_4Top) * listeningHeightLength;
                    beamOpeningAngle2TopEndPoint =
                            new Point(beamOpeningAngle2_4TopEndPointX, beamOpeningAngle2_4TopEndPointY);

                    var beamOpeningAngle2_4Bottom = -Angles.degreeToRadian(beamParameters.Beams[1].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[1].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle2_4BottomEndPointX = beamOpeningAngle2BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle2_4Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle2_4BottomEndPointY = beamOpeningAngle2BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle2_4Bottom) * listeningHeightLength;
                    beamOpeningAngle2BottomEndPoint = new Point(beamOpeningAngle2_4BottomEndPointX,
                                                                beamOpeningAngle2_4BottomEndPointY);

                    var beamAngle3_4OffsetX = acousticCenter.X -
                                              Math.Sin(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle3_4OffsetY = acousticCenter.Y -
                                              Math.Cos(tiltAngle) *
                                              (DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle3StartPoint = new Point(beamAngle3_4OffsetX, beamAngle3_4OffsetY);

                    var beamAngle3_4 = -Angles.degreeToRadian(beamParameters.Beams[2].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle3_4EndPointX = beamAngle3StartPoint.X + Math.Cos(beamAngle3_4) * listeningHeightLength;
                    var beamAngle3_4EndPointY = beamAngle3StartPoint.Y - Math.Sin(beamAngle3_4) * listeningHeightLength;
                    beamAngle3EndPoint = new Point(beamAngle3_4EndPointX, beamAngle3_4EndPointY);

                    beamOpeningAngle3TopStartPoint = new Point(beamAngle3_4OffsetX, beamAngle3_4OffsetY);
                    beamOpeningAngle3BottomStartPoint = new Point(beamAngle3_4OffsetX, beamAngle3_4OffsetY);
                    var beamOpeningAngle3_4Top = -Angles.degreeToRadian(-beamParameters.Beams[2].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[2].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle3_4TopEndPointX = beamOpeningAngle3TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle3_4Top) * listeningHeightLength;
                    var beamOpeningAngle3_4TopEndPointY = beamOpeningAngle3TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle3_4Top) * listeningHeightLength;
                    beamOpeningAngle3TopEndPoint =
                            new Point(beamOpeningAngle3_4TopEndPointX, beamOpeningAngle3_4TopEndPointY);

                    var beamOpeningAngle3_4Bottom = -Angles.degreeToRadian(beamParameters.Beams[2].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[2].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle3_4BottomEndPointX = beamOpeningAngle3BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle3_4Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle3_4BottomEndPointY = beamOpeningAngle3BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle3_4Bottom) * listeningHeightLength;
                    beamOpeningAngle3BottomEndPoint = new Point(beamOpeningAngle3_4BottomEndPointX,
                                                                beamOpeningAngle3_4BottomEndPointY);

                    var beamAngle4_4OffsetX = acousticCenter.X -
                                              Math.Sin(tiltAngle) * (DataSheet.NumberOfOutputs / beamParameters.Beams.Count +
                                                                     DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;
                    var beamAngle4_4OffsetY = acousticCenter.Y -
                                              Math.Cos(tiltAngle) * (DataSheet.NumberOfOutputs / beamParameters.Beams.Count +
                                                                     DataSheet.NumberOfOutputs / beamParameters.Beams.Count / 2) *
                                              beamDataSheet.SpeakerSpacing;

                    beamAngle4StartPoint = new Point(beamAngle4_4OffsetX, beamAngle4_4OffsetY);

                    var beamAngle4_4 = -Angles.degreeToRadian(beamParameters.Beams[3].Angle +
                                                            mechanicalParameters.TiltAngle);
                    var beamAngle4_4EndPointX = beamAngle4StartPoint.X + Math.Cos(beamAngle4_4) * listeningHeightLength;
                    var beamAngle4_4EndPointY = beamAngle4StartPoint.Y - Math.Sin(beamAngle4_4) * listeningHeightLength;
                    beamAngle4EndPoint = new Point(beamAngle4_4EndPointX, beamAngle4_4EndPointY);

                    beamOpeningAngle4TopStartPoint = new Point(beamAngle4_4OffsetX, beamAngle4_4OffsetY);
                    beamOpeningAngle4BottomStartPoint = new Point(beamAngle4_4OffsetX, beamAngle4_4OffsetY);
                    var beamOpeningAngle4_4Top = -Angles.degreeToRadian(-beamParameters.Beams[3].OpeningAngleDelay / 2 +
                                                                      beamParameters.Beams[3].Angle +
                                                                      mechanicalParameters.TiltAngle);
                    var beamOpeningAngle4_4TopEndPointX = beamOpeningAngle4TopStartPoint.X +
                                                          Math.Cos(beamOpeningAngle4_4Top) * listeningHeightLength;
                    var beamOpeningAngle4_4TopEndPointY = beamOpeningAngle4TopStartPoint.Y -
                                                          Math.Sin(beamOpeningAngle4_4Top) * listeningHeightLength;
                    beamOpeningAngle4TopEndPoint =
                            new Point(beamOpeningAngle4_4TopEndPointX, beamOpeningAngle4_4TopEndPointY);

                    var beamOpeningAngle4_4Bottom = -Angles.degreeToRadian(beamParameters.Beams[3].OpeningAngleDelay / 2 +
                                                                         beamParameters.Beams[3].Angle +
                                                                         mechanicalParameters.TiltAngle);
                    var beamOpeningAngle4_4BottomEndPointX = beamOpeningAngle4BottomStartPoint.X +
                                                             Math.Cos(beamOpeningAngle4_4Bottom) *
                                                             listeningHeightLength;
                    var beamOpeningAngle4_4BottomEndPointY = beamOpeningAngle4BottomStartPoint.Y -
                                                             Math.Sin(beamOpeningAngle4_4Bottom) * listeningHeightLength;
                    beamOpeningAngle4BottomEndPoint = new Point(beamOpeningAngle4_4BottomEndPointX,
                                                                beamOpeningAngle4_4BottomEndPointY);

                    break;
            }
        }

        /// <summary>
        /// Runs an update as a task. When nothing is running the action starts at once; otherwise
        /// the waiting request is cancelled and this one is chained after the current work, so only
        /// the newest waiting request runs next. Being async void, it returns to the caller before
        /// the work is done.
        /// </summary>
        public async void updateAsync(Action action)
        {
            // This task is started only in the first branch below, and only that path shows and
            // hides the adorner around the action.
            queueTask = new Task(() =>
                                 {
                                     mainViewModel.IsAdornerVisible = true;
                                     action.Invoke();
                                     mainViewModel.IsAdornerVisible = false;
                                 });

            // A missing or completed chain means nothing is running, so the new task starts
            // directly.
            if (executionTask == null || executionTask.IsCompleted)
            {
                executionTask = queueTask;
                executionTask.Start();
            }
            else
            {
                // Cancelling the previous source cancels the continuation queued by the previous
                // request. When requests arrive faster than updates finish, only the newest one
                // runs after the current work.
                if (cts != null)
                {
                    cts.Cancel();
                }

                cts = new CancellationTokenSource();
                try
                {
                    // The continuation becomes the execution task, so a later request waits for
                    // it too. Lazy cancellation keeps a cancelled one from completing before the
                    // task it follows.
                    executionTask = executionTask.ContinueWith(t =>
                                                     {
                                                         action.Invoke();
                                                     }, cts.Token, TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                    // The continuation runs however its antecedent ended, so a cancelled
                    // predecessor does not stop it. Awaiting a cancelled continuation throws; the
                    // empty catch absorbs that and any fault of the action.
                    await executionTask;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Queues a full recomputation of the current preset: tilt delays, opening delays and ADO
        /// gains in that order, then all plots, with a check of cts before and between the steps. A
        /// cancellation or any other exception silently stops the remaining steps. Returns at once
        /// when no preset is current.
        /// </summary>
        public void updateAllAsync()
        {
            if (currentPreset == null)
            {
                return;
            }

            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateTiltAngleDelays();
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateOpeningAngleDelays();
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateADOGains();
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                updatePlots();
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
        }


        /// <summary>
        /// Returns the amplitude factor for sound that travels distance metres at the given bin,
        /// from temperature, humidity and pressure; it is 1 while absorption is disabled. The
        /// attenuation alpha in dB per metre becomes 10^(-alpha·d/20), so 0.005 dB/m over 100 m is
        /// 0.5 dB, a factor of about 0.944.
        /// </summary>
        public double airAbsorption(double distance, int frequencyBin)
        {
            double airAbsorption = 1;

            if (airAbsorptionEnabled)
            {
                // Absolute temperature: the Celsius setting plus NaturalConstants.T0.
                var temperatureAbsolute = NaturalConstants.T0 + ambientTemperature;

                // pSat is the saturation vapour pressure at this temperature. h is then the water
                // vapour share in percent, since relativeHumidity is in percent and the pressure
                // is converted from hPa to Pa by multiplying by 100.
                var pSat = NaturalConstants.pr * Math.Pow(10,
                                                          -6.8346 *
                                                          Math.Pow(NaturalConstants.T01 / temperatureAbsolute,
                                                                   1.261) +
                                                          4.6151);
                var h = relativeHumidity * (pSat / (atmosphericPressure * 100));

                // fro and frn are the two relaxation frequencies of the model. fro carries the
                // (T/T0)^-1/2 factor and the exponential temperature term; frn carries the (0.02 +
                // h)/(0.391 + h) humidity term. Both scale with pressure relative to
                // NaturalConstants.pr.
                var fro = atmosphericPressure * 100 / NaturalConstants.pr *
                          Math.Pow((temperatureAbsolute / NaturalConstants.T0),
                                   -0.5) *
                          (9 + 280 * h *
                           Math.Exp(-4.17 * (Math.Pow(temperatureAbsolute / NaturalConstants.T0, -1 / 3.0) - 1)));

                var frn = atmosphericPressure * 100 / NaturalConstants.pr *
                          (24 + 4.04 * Math.Pow(10, 4) * h *
                           ((0.02 + h) / (0.391 + h)));

                // rel1 and rel2 are relaxation terms, each of the form c·exp(-θ/T)/(fr + f²/fr),
                // and rel2 is scaled by (T/T0)^-5/2. alpha adds the term with 1.84·10^-11 and
                // multiplies everything by 8.686·f² to get dB per metre.
                var rel1 = 0.1068 * Math.Exp(-3352 / temperatureAbsolute) *
                           Math.Pow(fro + Math.Pow(loudspeakerCharacteristics.FrequencyBins[frequencyBin], 2) / fro, -1);
                var rel2 = Math.Pow((temperatureAbsolute / NaturalConstants.T0), -5 / 2.0) *
                           (0.01275 * Math.Exp(-2239.1 / temperatureAbsolute) *
                            Math.Pow(frn + Math.Pow(loudspeakerCharacteristics.FrequencyBins[frequencyBin], 2) / frn, -1) + rel1);

                var alphaDBPerMeter = 8.686 * Math.Pow(loudspeakerCharacteristics.FrequencyBins[frequencyBin], 2) *
                                      (1.84 * Math.Pow(10, -11) *
                                       Math.Pow(atmosphericPressure * 100 / NaturalConstants.pr, -1) *
                                       Math.Pow(temperatureAbsolute / NaturalConstants.T0, 1 / 2.0) + rel2);

                airAbsorption = Math.Pow(10,
                                         -alphaDBPerMeter * distance / 20);
            }

            return airAbsorption;
        }

        /// <summary>
        /// Interpolates the complex directivity linearly between the two table rows around angle,
        /// at one frequency bin. With 5° rows, 12.5° mixes rows 2 and 3 half and half, and 357°
        /// mixes row 71 and row 0 with weight 0.4 on row 0.
        /// </summary>
        public Complex interpolateDirectivityValue(double angle, Complex[,] directivity, int frequencyBin)
        {
            // Only one 360° correction is applied in each direction, so callers must pass angles
            // from -360 up to but not including 720. The angles from the simulation lie between
            // -180 + tilt and 180 + tilt.
            if (angle < 0)
            {
                angle += 360;
            }

            if (angle >= 360)
            {
                angle -= 360;
            }

            var coefficient = Convert.ToInt32(Math.Floor(angle / angleStepSize));
            Complex val1 = directivity[coefficient,
                                       frequencyBin];
            // The upper row wraps to row 0 after the last row, so the interpolation is continuous
            // across 360°.
            Complex val2 = directivity[coefficient + 1 < directivity.GetLength(0) ? coefficient + 1 : 0,
                                       frequencyBin];

            var result = val1 + (val2 - val1) * (Complex) ((angle - coefficient * angleStepSize) / angleStepSize);

            return result;
        }

        /// <summary>
        /// Returns the complex gain of an output's equalizer at a frequency in Hz: the product of
        /// every activated IIR filter times the FIR response at frequency/SamplingRate (1000 Hz at
        /// a 48 kHz rate is 0.0208). With no IIR list, or on any exception, it returns 1 and the
        /// FIR part is not applied.
        /// </summary>
        public Complex transferFuncValue(int outputNumber, double frequency)
        {
            var equalizer = CurrentPreset.Outputs[outputNumber].Equalizer;
            Complex iirTransferFunctionValue;
            try
            {
                if (equalizer.IIRFilters == null)
                {
                    iirTransferFunctionValue = new Complex(1, 0);
                    return iirTransferFunctionValue;
                }

                // The bypass test sits inside Where, so a bypassed IIR section filters out every
                // filter and Aggregate returns its seed of 1. Null filters are skipped by the ?.
                // test.
                iirTransferFunctionValue = equalizer.IIRFilters
                                                    .Where(filter => equalizer.IIRBypassed == false)
                                                    .Where(filter => filter?.Activated == true)
                                                    .Select(filter => filter.transferFuncValue(frequency))
                                                    .Aggregate(new Complex(1, 0), (x, y) => x * y);

                // The FIR response is evaluated at the frequency normalised to the sampling rate,
                // and its product with the IIR part is the output's overall response.
                var firTransferFunctionValue = equalizer.calcFIRTransferFunctionValue(
                                                                                      frequency / beamDataSheet.SamplingRate,
                                                                                      equalizer.FirCoefficients);

                iirTransferFunctionValue *= firTransferFunctionValue;
            }
            catch (Exception)
            {
                iirTransferFunctionValue = new Complex(1, 0);
            }

            return iirTransferFunctionValue;
        }

        /// <summary>
        /// Handles text received from the device. The text may hold several messages separated by
        /// +#\r\n, each of the form type(values)arguments. Type 6 is ignored, type 102 updates the
        /// meters, and any other type is logged as an error; an exception anywhere is logged with
        /// its message.
        /// </summary>
        public override void ParseMessage(string msg)
        {
            try
            {
                var messages = msg.Split(new[] { "+#\r\n" }, StringSplitOptions.None);

                foreach (var rec in messages)
                {
                    // parts[0] is the type, parts[1] the text inside the parentheses and parts[2]
                    // the semicolon-separated arguments after them.
                    var parts = rec.Split('(', ')');
                    if (parts[0] == string.Empty)
                    {
                        parts[0] = "6"; // 6 = meaning empty message
                    }

                    // A non-numeric type throws here, and the catch below logs it; pieces after
                    // the failing one are not processed.
                    var messageType = Convert.ToInt32(parts[0]);
                    var attachedValues = parts[1];
                    var arguments = parts[2];

                    attachedValues.Split(';');
                    var slices = arguments.Split(';');

                    // EmptyMessage
                    if (messageType == 6)
                    {
                        // do nothing
                    }

                    else if (messageType == 102) // 102 = meaning meter data
                    {
                        // Meters update only while some device is current. Meter data carries four
                        // values per input, in the order peak primary, RMS primary, peak
                        // secondary, RMS secondary, so one input reads slices 0 to 3. A value that
                        // fails to parse becomes 0, because TryParse sets its out argument to 0;
                        // too few slices throw and end in the catch.
                        if (mainViewModel.CurrentDevice != null)
                        {
                            var val = 0.0;
                            var i = 0;

                            foreach (var input in currentPreset.Inputs)
                            {
                                double.TryParse(slices[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                                input.PeakLevelPrimary = val;
                                i++;
                                double.TryParse(slices[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                                input.RMSLevelPrimary = val;
                                i++;
                                double.TryParse(slices[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                                input.PeakLevelSecondary = val;
                                i++;
                                double.TryParse(slices[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                                input.RMSLevelSecondary = val;
                                i++;
                            }

                            // Both level properties are announced as changed once, after all
                            // inputs are updated.
                            OnPropertyChanged("InputPrimaryLevels");
                            OnPropertyChanged("InputSecondaryLevels");
                        }
                    }

                    else
                    {
                        // Any other type is logged together with the whole received text.
                        var incomingMessage = new Message(Message.MessageType.error,
                                                          new object[] { Resources.ReceivedWrongMessage + ": \n " + msg + " \" " });
                        incomingMessage.Status = Message.MessageStatus.error;

                        // Messages is changed only through the UI dispatcher, here and in the
                        // catch below.
                        Application.Current.Dispatcher.Invoke(() =>
                                                              {
                                                                  Messages.Add(incomingMessage);
                                                              });
                    }
                }
            }
            catch (Exception ex)
            {
                var incomingMessage = new Message(Message.MessageType.error,
                                                  new object[] {
                                                          Resources.ReceivedErroneousMessage + "Fehlerhafte Nachricht empfangen:\n" +
                                                          ex.Message
                                                          + "."
                                                  });
                incomingMessage.Status = Message.MessageStatus.error;

                Application.Current.Dispatcher.Invoke(() =>
                                                      {
                                                          // Before adding, the oldest entry is dropped when
                                                          // more than 100 are held. The new entry is then
                                                          // selected.
                                                          if (Messages.Count > 100)
                                                          {
                                                              Messages.RemoveAt(0);
                                                          }

                                                          Messages.Add(incomingMessage);
                                                          SelectedMessage = Messages[Messages.Count - 1];
                                                      });
            }
        }

        /// <summary>
        /// Offline wins outright. Otherwise the device is online_saved when no preset's
        /// ModificationDate is later than saveDate, and online_unsaved when at least one is. With
        /// no presets the newest date stays MinValue and the result is saved.
        /// </summary>
        public override void updateConnectionStatus()
        {
            if (status == StatusType.Offline)
            {
                ConnectionStatus = ConnectionStatus.offline;
                return;
            }

            var presetDate = DateTime.MinValue;
            foreach (var p in Presets)
            {
                if (p.ModificationDate > presetDate)
                {
                    presetDate = p.ModificationDate;
                }
            }

            if (presetDate <= saveDate)
            {
                ConnectionStatus = ConnectionStatus.online_saved;
            }

            else
            {
                ConnectionStatus = ConnectionStatus.online_unsaved;
            }
        }

        /// <summary>
        /// Returns the inputs of the current preset, so CurrentPreset must be set.
        /// </summary>
        public override ObservableCollection<Input> GetInputs()
        {
            return CurrentPreset.Inputs;
        }

        /// <summary>
        /// Writes one BeamDevice element with the name, the current preset number, the data sheet
        /// type, every preset, then the sampling rate. readFromDocument accepts these children in
        /// any order but rejects any other element name.
        /// </summary>
        public override void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("BeamDevice");
            writer.WriteElementString("DeviceName", Name.ToString());
            writer.WriteElementString("CurrentPresetNumber", CurrentPreset.Number.ToString());
            writer.WriteElementString("DataSheetName", beamDataSheet.DeviceType);

            foreach (var preset in Presets)
            {
                preset.WriteToDocument(writer);
            }

            writer.WriteElementString("SamplingRate", SamplingRate.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds a new device for the data sheet name, which runs the full constructor, and fills
        /// it from a reader positioned at or inside a BeamDevice element. The type and sampling
        /// rate must match the new device, or an exception stops the load. The current preset is
        /// applied only after all children are read, because the Preset case replaces the preset
        /// objects.
        /// </summary>
        public static BeamDevice readFromDocument(string name, MainViewModel mainViewModel, XmlReader reader)
        {
            var device = new BeamDevice(name, mainViewModel);
            int currentPresetNumber = 0;
            device.Name = device.beamDataSheet.DeviceType;
            reader.MoveToContent();
            // The start tag is consumed only when the reader sits on it, so the method also works
            // when the caller has already stepped inside.
            if (reader.Name == "BeamDevice")
            {
                reader.ReadStartElement();
                reader.MoveToContent(); //Just incase of Whitespace etc between tags
            }

            // Loops over child elements until the closing tag. Each case reads its element and
            // then moves to the next content node, skipping whitespace.
            while (reader.Name != "BeamDevice" && reader.NodeType != XmlNodeType.EndElement)
                // else -> Exception
            {
                switch (reader.Name)
                {
                    case "DeviceName":
                        device.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;

                    case "CurrentPresetNumber":
                        // The number is kept and the matching preset becomes current once all
                        // presets are read.
                        currentPresetNumber = reader.ReadElementContentAsInt();
                        reader.MoveToContent();
                        break;

                    case "DataSheetName":

                        var deviceTypeXML = reader.ReadElementContentAsString();
                        var deviceTypeExpected = device.beamDataSheet.DeviceType;

                        // extensionDante is a fixed suffix stripped from both the stored type and
                        // the expected type, so types that differ only by it still match. Both
                        // strings must be at least as long as the suffix, or Substring throws.
                        var extensionDante = " Dante";

                        if (deviceTypeXML.Substring(deviceTypeXML.Length - extensionDante.Length, extensionDante.Length) ==
                            extensionDante)
                        {
                            deviceTypeXML = deviceTypeXML.Substring(0, deviceTypeXML.Length - extensionDante.Length);
                        }

                        if (deviceTypeExpected.Substring(deviceTypeExpected.Length - extensionDante.Length,
                                                         extensionDante.Length) ==
                            extensionDante)
                        {
                            deviceTypeExpected = deviceTypeExpected.Substring(0,
                                                                              deviceTypeExpected.Length -
                                                                              extensionDante.Length);
                        }

                        if (!deviceTypeExpected.Equals(deviceTypeXML))
                        {
                            throw new Exception(Resources.DeviceTypeDoesNotMatch);
                        }

                        reader.MoveToContent();
                        break;

                    case "Preset":
                        int j;
                        // Reads consecutive Preset elements into slots 0, 1, 2 and so on, giving
                        // element j the number j + 1. More Preset elements than the device has
                        // slots throw ArgumentOutOfRangeException.
                        for (j = 0; reader.Name == "Preset"; j++)
                        {
                            device.presets[j] = BeamPreset.readFromDocument(j + 1, device, reader);
                            reader.MoveToContent(); //Just incase of Whitespace etc between tags
                        }

                        break;

                    case "SamplingRate":

                        // The stored rate is compared with this device's SamplingRate, and any
                        // difference aborts the load.
                        if (reader.ReadElementContentAsInt() != device.SamplingRate)
                        {
                            throw new Exception(Resources.SamplingRateDoesNotMatch);
                        }

                        reader.MoveToContent();
                        break;

                    default: throw new Exception("Cannot parse:" + reader.Name);
                }
            }

            // Zero means no CurrentPresetNumber element was read, and the constructor's first
            // preset stays current. The fields are set directly, so no dialog, device message or
            // change event follows.
            if (currentPresetNumber > 0)
            {
                device.currentPreset = device.presets[currentPresetNumber - 1];
                device.selectedPreset = device.presets[currentPresetNumber - 1];
            }

            // Consumes the closing BeamDevice tag, leaving the reader after this element.
            reader.ReadEndElement();

            return device;
        }

        /// <summary>
        /// Builds a text export of the current preset on a background task under a wait cursor. It
        /// writes a fixed header with the tilt angle and the data sheet type, then one section per
        /// output with its settings and its combined FIR and IIR response sampled from 0 Hz to half
        /// the sampling rate, then a fixed closing block. Numbers use invariant culture, so '.' is
        /// always the decimal point.
        /// </summary>
        public async Task<string> exportBeamConfigToDocument()
        {
            var exportString = "";

            using (new WaitCursor())
            {
                await Task.Run(() =>
                               {
                                   // The type name minus its first three characters; a DeviceType
                                   // shorter than three characters throws.
                                   var systemString = DataSheet.DeviceType.Substring(3);

                                   // The header lines are fixed text; only the system name, the
                                   // tilt angle and the output count come from the device.
                                   exportString += "\"GLC\"" + Environment.NewLine;
                                   exportString += "\"Format\", \"GLL Configuration\"" + Environment.NewLine;
                                   exportString += "\"FormatVersion\", \"1.01\"" + Environment.NewLine + Environment.NewLine;

                                   exportString += "\"Configuration\"" + Environment.NewLine;
                                   exportString += "\"Used System\", \"" + systemString + "\", \"" + systemString + "\", \"LA\", 1.00, \"Northwind Acoustics\"" +
                                                   Environment.NewLine;
                                   exportString += "\"Frame\", \"No Frame\"" + Environment.NewLine;
                                   exportString += "\"Pinpoint Used\", \"No\"" + Environment.NewLine;
                                   exportString += "\"Pinpoint\", 0" + Environment.NewLine;
                                   exportString += "\"Angle\", " +
                                                   CurrentPreset.MechanicalParameters.TiltAngle.ToString(CultureInfo.InvariantCulture) +
                                                   Environment.NewLine;
                                   exportString += "\"Elements\", 1" + Environment.NewLine;
                                   exportString += "\"Element\"" + Environment.NewLine;
                                   exportString += "\"Box Type\", \"" + systemString + "\"" + Environment.NewLine;
                                   exportString += "\"Connecting Angle\", 0.00" + Environment.NewLine;
                                   exportString += "\"Gain\", 0.00" + Environment.NewLine;
                                   exportString += "\"Input Config\", \"active\"" + Environment.NewLine;

                                   exportString += "\"Inputs\", 1" + Environment.NewLine;
                                   exportString += "\"Input\"" + Environment.NewLine;
                                   exportString += "\"Internal Filter\", \"default\"" + Environment.NewLine;
                                   exportString += "\"Override Setting\", \"Custom Export\"" + Environment.NewLine;
                                   exportString += "\"Internal Filters To Override\", " + DataSheet.NumberOfOutputs +
                                                   Environment.NewLine + Environment.NewLine;

                                   // helper variables to export filters points
                                   int steps = 4096;
                                   // A 4096-point grid: samples are fs/4096 apart up to fs/2, and
                                   // the header announces 4096/2 + 1 = 2049 frequency samples. At
                                   // 48 kHz the spacing is 11.71875 Hz.
                                   var spaceBetweenFrequencySamples = (double) DataSheet.SamplingRate / steps;
                                   var firFilterTaps = DataSheet.NumberOfFIRFilterTaps;
                                   double samplingRate = DataSheet.SamplingRate;


                                   var outputStrings = new string[CurrentPreset.Outputs.Count];

                                   var outputCtr = 0;
                                   // Outputs are handled in list order, and outputCtr indexes both
                                   // the output and its text section.
                                   foreach (var outp in CurrentPreset.Outputs)
                                   {
                                       var output = CurrentPreset.Outputs[outputCtr];
                                       outputStrings[outputCtr] += output.ExportOutputConfigToDocument();
                                       outputStrings[outputCtr] += "\"Filters\", 1" + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Filter\", \"Custom-Filter.spk\", \"\"" + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Kind of Filter\", \"FIR Filter\"" + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Bypass\", \"No\"" + Environment.NewLine;
                                       // The gain is the output level rounded to two places.
                                       outputStrings[outputCtr] += "\"Gain\", " + Math.Round(output.Level, 2).ToString(CultureInfo.InvariantCulture) +
                                                                   Environment.NewLine;
                                       // The delay adds the FIR filter length in ms to the output
                                       // delay; 512 taps at 48 kHz add 512/48000·1000 ≈ 10.67 ms.
                                       outputStrings[outputCtr] += "\"Delay\", " + Math.Round(firFilterTaps / samplingRate * 1000 + output.Delay, 2)
                                                                                 .ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Frequency Samples\", " + (steps / 2 + 1) + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Time Samples\", " + steps + Environment.NewLine;
                                       outputStrings[outputCtr] += "\"Sample Rate\", " + DataSheet.SamplingRate.ToString(CultureInfo.InvariantCulture) +
                                                                   Environment.NewLine;
                                       for (double val = 0; val <= samplingRate / 2; val += spaceBetweenFrequencySamples)
                                       {
                                           // Each sample multiplies the FIR response at the
                                           // normalised frequency val/fs by the IIR response at
                                           // val. It is written as real and imaginary parts
                                           // rounded to nine places.
                                           var tfval = output.Equalizer.calcFIRTransferFunctionValue(val / samplingRate,
                                                        output.Equalizer.FirCoefficients) * output.Equalizer.calcIirTransferFunctionPointValue(val);
                                           outputStrings[outputCtr] += "\"Sample\", " + Math.Round(val, 5).ToString(CultureInfo.InvariantCulture) + "," +
                                                                       Math.Round(tfval.Real, 9).ToString(CultureInfo.InvariantCulture) + "," +
                                                                       Math.Round(tfval.Imaginary, 9).ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                                       }

                                       outputStrings[outputCtr] += Environment.NewLine;
                                       outputCtr++;
                                   }

                                   // The output sections are joined in output order.
                                   exportString += String.Join(string.Empty, outputStrings);

                                   // The closing block is fixed text describing an external filter
                                   // section with no filters and zero gain and delay.
                                   exportString += "\"External Filter\"" + Environment.NewLine;
                                   exportString += "\"GFB\"" + Environment.NewLine;
                                   exportString += "\"Format\", \"General Lspk\"" + Environment.NewLine;
                                   exportString += "\"FormatVersion\", \"1.0\"" + Environment.NewLine + Environment.NewLine;
                                   exportString += "\"Bypass\", \"No\"" + Environment.NewLine;
                                   exportString += "\"Gain\", 0.00" + Environment.NewLine;
                                   exportString += "\"Delay\", 0.00" + Environment.NewLine;
                                   exportString += "\"Invert Polarity\", \"No\"" + Environment.NewLine + Environment.NewLine;

                                   exportString += "\"Filters\", 0" + Environment.NewLine;
                               });
            }

            return exportString;
        }

        /// <summary>
        /// Lazily yields start, start + step and so on while the value is below the end, which is
        /// excluded; (20, 100, 20) gives 20, 40, 60, 80. A step of 0 or less never reaches the end,
        /// so the sequence never stops.
        /// </summary>
        public IEnumerable<double> SteppedFrequencyList(double startIndex, double endEndex, double stepSize)
        {
            for (var i = startIndex; i < endEndex; i += stepSize)
            {
                yield return i;
            }
        }

        /**
         * Reads the directivity .dat file and parses it into frequency bins, sensitivity values and a
         * 2 dimensional Complex-Array which can be read afterwards in the render method.
         */
        public void readDirectivity()
        {
            // The array sizes come from frequencySteps and the data sheet's DirectivityAngleCount,
            // not from the file. The file must supply at least that many values per line and that
            // many angle lines.
            var frequencyBins = new double[frequencySteps];
            var directivity = new Complex[(DataSheet as BeamDataSheet).DirectivityAngleCount, frequencyBins.Length];
            var sensitivity = new Complex[frequencyBins.Length];

            var dataAsArray = File.ReadAllLines((DataSheet as BeamDataSheet).DirectivityPath);

            // A number format with '.' as decimal separator, so the frequencies parse the same
            // under every system locale.
            var nfi = new NumberFormatInfo();
            nfi.NumberGroupSeparator = ",";
            nfi.NumberDecimalSeparator = ".";

            var currLine = dataAsArray[0].Split(' ');

            for (var i = 0; i < frequencyBins.Length; i++)
            {
                frequencyBins[i] = Convert.ToDouble(currLine[i], nfi);
            }

            // Captures two numbers in one token, the real and the imaginary part. The second
            // number may carry its own sign, so a token like 0.8-0.1 gives 0.8 and -0.1.
            var regex = new Regex(@"([-+]?\d+\.?\d*|[-+]?\d*\.?\d+)\s*([-+]?\d+\.?\d*|[-+]?\d*\.?\d+)");
            currLine = dataAsArray[1].Split(' ');
            for (var i = 0; i < sensitivity.Length; i++)
            {
                var match = regex.Match(currLine[i]);
                sensitivity[i] = new Complex(
                                             double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                                             double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
            }

            for (var i = 0; i < directivity.GetLength(0); i++)
            {
                currLine = dataAsArray[i + 2].Split(' ');

                for (var j = 0; j < directivity.GetLength(1); j++)
                {
                    var match = regex.Match(currLine[j]);
                    directivity[i, j] = new Complex(
                                                    double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                                                    double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                }
            }

            // The three arrays replace the old ones together, only after all parsing has
            // succeeded, so a failed read leaves the previous data in place.
            loudspeakerCharacteristics.FrequencyBins = frequencyBins;
            loudspeakerCharacteristics.Directivity = directivity;
            loudspeakerCharacteristics.Sensitivity = sensitivity;
        }

        // Deklarationen ---------------------------------
        public PlotModel PlotModelBeamSideView
        {
            get => plotModelBeamSideView;
            set
            {
                plotModelBeamSideView = value;
                OnPropertyChanged("PlotModelBeamSideView");
            }
        }

        public PlotModel PlotModelBeamSPL
        {
            get => plotModelBeamSPL;
            set
            {
                plotModelBeamSPL = value;
                OnPropertyChanged("PlotModelBeamSPL");
            }
        }

        public PlotModel PlotModelFrequencyPlot
        {
            get => plotModelFrequencyPlot;
            set
            {
                plotModelFrequencyPlot = value;
                OnPropertyChanged("PlotModelFrequencyPlot");
            }
        }

        /// <summary>
        /// Copies the theme's TextBrush colour onto titles, plot borders and tick lines, and the
        /// major and minor grid-line colours onto every axis held in the fields. It colours the
        /// axis objects present at the time of the call; the update methods build new side-view,
        /// SPL and frequency-plot axes on each redraw. All these fields must be set, and the
        /// constructor calls it after updatePlots has built them.
        /// </summary>
        public override void RefreshPlotModelColors()
        {
            // The theme values are read from the application resources on every call, so calling
            // it again picks up the current theme.
            var fontColor = (SolidColorBrush) Application.Current.Resources["TextBrush"];

            plotModelBeamSPL.TextColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            plotModelBeamSPL.PlotAreaBorderColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                    fontColor.Color.B);

            plotModelBeamSideView.TextColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                               fontColor.Color.B);
            plotModelBeamSideView.PlotAreaBorderColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                         fontColor.Color.B);

            distanceAxis.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            SPLAxis.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);

            xAxisDepth.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            yAxisHeight.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            colorbarAxis.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);

            // Inputs and Outputs
            plotModelOutputMagnitude.TextColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                  fontColor.Color.B);
            plotModelOutputMagnitude.PlotAreaBorderColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                            fontColor.Color.B);
            plotModelInputMagnitude.TextColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                 fontColor.Color.B);
            plotModelInputMagnitude.PlotAreaBorderColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G,
                                                                           fontColor.Color.B);

            magnitudeAxis.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            magnitudeAxis2.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            frequencyAxis.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);
            frequencyAxis2.TicklineColor = OxyColor.FromRgb(fontColor.Color.R, fontColor.Color.G, fontColor.Color.B);

            // The grid-line colours come from the MajorGridLineColor and MinorGridLineColor
            // resources and go onto the magnitude, frequency, distance, SPL, depth, height and
            // colour axes alike.
            var gridLineColor = (Color) Application.Current.Resources["MajorGridLineColor"];
            var oxyGridLineColor = OxyColor.FromRgb(gridLineColor.R, gridLineColor.G, gridLineColor.B);

            magnitudeAxis.MajorGridlineColor = oxyGridLineColor;
            magnitudeAxis2.MajorGridlineColor = oxyGridLineColor;
            frequencyAxis.MajorGridlineColor = oxyGridLineColor;
            frequencyAxis2.MajorGridlineColor = oxyGridLineColor;

            distanceAxis.MajorGridlineColor = oxyGridLineColor;
            SPLAxis.MajorGridlineColor = oxyGridLineColor;

            xAxisDepth.MajorGridlineColor = oxyGridLineColor;
            yAxisHeight.MajorGridlineColor = oxyGridLineColor;
            colorbarAxis.MajorGridlineColor = oxyGridLineColor;

            gridLineColor = (Color) Application.Current.Resources["MinorGridLineColor"];
            oxyGridLineColor = OxyColor.FromRgb(gridLineColor.R, gridLineColor.G, gridLineColor.B);

            magnitudeAxis.MinorGridlineColor = oxyGridLineColor;
            magnitudeAxis2.MinorGridlineColor = oxyGridLineColor;
            frequencyAxis.MinorGridlineColor = oxyGridLineColor;
            frequencyAxis2.MinorGridlineColor = oxyGridLineColor;

            distanceAxis.MinorGridlineColor = oxyGridLineColor;
            SPLAxis.MinorGridlineColor = oxyGridLineColor;

            xAxisDepth.MinorGridlineColor = oxyGridLineColor;
            yAxisHeight.MinorGridlineColor = oxyGridLineColor;
            colorbarAxis.MinorGridlineColor = oxyGridLineColor;
        }

        /// <summary>
        /// Builds the input and output magnitude plots: fixed -30 to 15 dB axes, logarithmic
        /// frequency axes between the main view model's boundaries, and one line series per input
        /// and output of the current preset, coloured like its channel and filled with zero points.
        /// </summary>
        private void initializePlots()
        {
            // plot model for outputs
            plotModelOutputMagnitude = new PlotModel
                                       {
                                               Background = OxyColors.Transparent,
                                               PlotAreaBackground = OxyColors.Transparent
                                       };
            // The magnitude range is fixed at -30 to 15 dB, and the absolute limits equal it, so
            // the view cannot move outside that range.
            magnitudeAxis = new LinearAxis
                            {
                                    Minimum = -30,
                                    Maximum = 15,
                                    AbsoluteMinimum = -30,
                                    AbsoluteMaximum = 15,
                                    Title = Resources.MagnitudeWithUnit,
                                    Position = AxisPosition.Left,
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MajorStep = 10,
                                    MinorGridlineStyle = LineStyle.Solid,
                                    MinorStep = 5,
                                    IsZoomEnabled = false
                            };

            frequencyAxis = new LogarithmicAxis
                            {
                                    Minimum = mainViewModel.FrequencyLowerBoundary,
                                    Maximum = mainViewModel.FrequencyUpperBoundary,
                                    Title = Resources.FrequencyWithUnit,
                                    Position = AxisPosition.Bottom,
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MajorStep = 10,
                                    MinorGridlineStyle = LineStyle.Solid,
                                    MinorStep = 1,
                                    IsZoomEnabled = false,
                                    AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary,
                                    AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary
                            };


            plotModelOutputMagnitude.Axes.Add(frequencyAxis);
            plotModelOutputMagnitude.Axes.Add(magnitudeAxis);

            // initialize line series
            foreach (var output in GetOutputs())
            {
                // Series are added in output order, one per output of the current preset, in that
                // output's colour.
                var outputMagnitudeSeries = new LineSeries();
                outputMagnitudeSeries.Color = OxyColor.FromArgb(output.Color.A, output.Color.R, output.Color.G,
                                                                output.Color.B);
                listOfOutputSeries.Add(outputMagnitudeSeries);
                plotModelOutputMagnitude.Series.Add(outputMagnitudeSeries);
            }

            // plot model for inputs
            plotModelInputMagnitude = new PlotModel
                                      {
                                              Background = OxyColors.Transparent,
                                              PlotAreaBackground = OxyColors.Transparent
                                      };
            magnitudeAxis2 = new LinearAxis
                             {
                                     Minimum = -30,
                                     Maximum = 15,
                                     AbsoluteMinimum = -30,
                                     AbsoluteMaximum = 15,
                                     Title = Resources.MagnitudeWithUnit,
                                     Position = AxisPosition.Left,
                                     MajorGridlineStyle = LineStyle.Solid,
                                     MajorStep = 10,
                                     MinorGridlineStyle = LineStyle.Solid,
                                     MinorStep = 5,
                                     IsZoomEnabled = false
                             };


            frequencyAxis2 = new LogarithmicAxis
                             {
                                     Minimum = mainViewModel.FrequencyLowerBoundary,
                                     Maximum = mainViewModel.FrequencyUpperBoundary,
                                     AbsoluteMinimum = mainViewModel.FrequencyLowerBoundary,
                                     AbsoluteMaximum = mainViewModel.FrequencyUpperBoundary,
                                     Title = Resources.FrequencyWithUnit,
                                     Position = AxisPosition.Bottom,
                                     MajorGridlineStyle = LineStyle.Solid,
                                     MajorStep = 10,
                                     MinorGridlineStyle = LineStyle.Solid,
                                     MinorStep = 1,
                                     IsZoomEnabled = false
                             };

            plotModelInputMagnitude.Axes.Add(frequencyAxis2);
            plotModelInputMagnitude.Axes.Add(magnitudeAxis2);


            // initialize line series
            foreach (var input in CurrentPreset.Inputs)
            {
                var inputMagnitudeSeries = new LineSeries();
                inputMagnitudeSeries.Color = OxyColor.FromArgb(input.Color.A, input.Color.R, input.Color.G,
                                                               input.Color.B);
                listOfInputSeries.Add(inputMagnitudeSeries);
                plotModelInputMagnitude.Series.Add(inputMagnitudeSeries);
            }
            
            // add data points
            foreach (var dataSeries in listOfOutputSeries)
            {
                // The points are spaced geometrically: starting at the lower boundary, each is
                // multiplied by FrequencyResolution while it is not above the upper boundary, so
                // 20 Hz with a factor of 1.1 gives 20, 22, 24.2 and so on. With a positive start,
                // a factor of 1 or less never ends the loop.
                for (double lower = mainViewModel.FrequencyLowerBoundary;
                     lower <= mainViewModel.FrequencyUpperBoundary; lower *= mainViewModel.FrequencyResolution)
                {
                    dataSeries.Points.Add(new DataPoint(lower, 0));
                }
            }

            // add data points to inputs
            foreach (var dataSeries in listOfInputSeries)
            {
                for (double lower = mainViewModel.FrequencyLowerBoundary;
                     lower <= mainViewModel.FrequencyUpperBoundary; lower *= mainViewModel.FrequencyResolution)
                {
                    dataSeries.Points.Add(new DataPoint(lower, 0));
                }
            }
        }

        /// <summary>
        /// Computes the level across every frequency bin at one receiver point,
        /// FrequencyPlotDistance along x at the preset's listening height, by summing all drivers
        /// as updateBeamSideViewPlot does. It optionally smooths the result and builds the
        /// frequency plot. It reads loudspeakerPositions and listeningHeightEndpoint, so
        /// updateBeamSideViewPlot must have run for the current geometry.
        /// </summary>
        public void updateBeamFrequencyPlot()
        {
            plotModelFrequencyPlot = new PlotModel
                                     {
                                             Title = Resources.FrequencyResponseAtDistance + " " +
                                                     FrequencyPlotDistance + "m " + Resources.OnListeningHeight + " " +
                                                     listeningHeightEndpoint.Y + "m"
                                             ,
                                             TitleFontSize = 15
                                     };
            plotModelFrequencyPlot.Background = OxyColors.Transparent;
            plotModelFrequencyPlot.PlotAreaBackground = OxyColors.Transparent;
            // Gebietfüllung
            var frequencyPlotArea = new AreaSeries
                                    {
                                            Color = listeningColor
                                    };

            // Berechne Raum für spezifische Frequenz
            var gridBeamComplex = new Complex[FrequencySteps];
            var gridBeamMagnitude = new double[FrequencySteps];
            frequencyResponse = new double[FrequencySteps];

            // Distance, level, direction and polarity depend only on the driver, so they are
            // computed once per driver. Only the phase, absorption, directivity, sensitivity and
            // equalizer response vary per bin.
            for (var i = 0; i < DataSheet.NumberOfOutputs; i++)
            {
                // Abstand zum Lautsprecher
                var xDelta = FrequencyPlotDistance - loudspeakerPositions[i].X;
                var yDelta = CurrentPreset.AudienceParameters.ListeningHeight - loudspeakerPositions[i].Y;
                var r = Math.Sqrt(
                                  Math.Pow(xDelta, 2) +
                                  Math.Pow(yDelta, 2));
                if (r == 0)
                {
                    r = 0.01;
                }

                // Level des Lautsprechers in Pascal
                var level = Math.Pow(10,
                                     CurrentPreset.Outputs[i].Level /
                                     20);

                // Richtungswinkel Phi
                double angle;
                if (yDelta > 0)
                {
                    angle = 360 - Angles.radianToDegree(Math.Acos(xDelta / r));
                }
                else
                {
                    angle = Angles.radianToDegree(Math.Acos(xDelta / r));
                }

                angle -= 180;
                angle += CurrentPreset.MechanicalParameters.TiltAngle;

                var factor = CurrentPreset.Outputs[i].PhaseReversed ? -1 : 1;

                for (var j = 0; j < FrequencySteps; j++)
                {
                    // Phasenverschiebung wegen Weg- und Schallgeschwindigkeitunterschied
                    var phase = 2 * Math.PI * loudspeakerCharacteristics.FrequencyBins[j] *
                                (r / NaturalConstants.SpeedOfSound +
                                 CurrentPreset.Outputs[i].Delay /
                                 1000);

                    var amplitude = level *
                                    airAbsorption(r, j) / r;

                    // Beinflussung über Richtcharakteristik, Level und Phase
                    Complex directivity = interpolateDirectivityValue(angle,
                                                                      loudspeakerCharacteristics.Directivity, j);
                    Complex sensitivity = loudspeakerCharacteristics.Sensitivity[j];
                    Complex transferFunction = transferFuncValue(i, loudspeakerCharacteristics.FrequencyBins[j]);

                    // Einträge in Vektoren an bestimmter Stelle im Raum schreiben
                    gridBeamComplex[j] += factor * directivity * sensitivity * transferFunction * Complex.FromPolarCoordinates(amplitude, phase);
                }
            }

            // average over all frequencies
            for (var j = 0; j < FrequencySteps; j++)
            {
                // Unlike the side view there is nothing to average across bins here: each bin's
                // magnitude becomes dB plus SpeakerSensitivity, rounded to 0.1.
                gridBeamMagnitude[j] = Math.Round(20 * Math.Log10(gridBeamComplex[j].Magnitude) + (DataSheet as BeamDataSheet).SpeakerSensitivity, 1);
            }

            if (frequencySmoothingEnabled)
            {
                // Smoothing averages the dB values over a window of about 1/b octave around each
                // bin, where b is FrequencyPlotSmoothingFactor. The half width in bins is round(f
                // / width / FrequencyStepSize / 2); b = 3 at 1000 Hz gives 1000/4.32/20/2 ≈ 5.8,
                // rounded to 6, so the window is j-6 to j+5, twelve bins.
                var fractionalOctaveWidth = Math.Pow(2, 1.0 / (FrequencyPlotSmoothingFactor * 2)) /
                                            (Math.Pow(2, 1.0 / FrequencyPlotSmoothingFactor) - 1);
                for (var j = 0; j < FrequencySteps; j++)
                {
                    var upperBin =
                            Convert.ToInt16(Math.Round(
                                                       loudspeakerCharacteristics.FrequencyBins[j] / fractionalOctaveWidth /
                                                       FrequencyStepSize / 2));
                    // The window is clipped at both ends of the table. frequencyResponse starts at
                    // zero because it was freshly allocated above, so the sums begin from nothing.
                    var lowerIndex = j - upperBin > 0 ? j - upperBin : 0;
                    var range = (j + upperBin < FrequencySteps ? j + upperBin : FrequencySteps) - lowerIndex;

                    for (var k = lowerIndex; k < lowerIndex + range; k++)
                    {
                        frequencyResponse[j] += gridBeamMagnitude[k];
                    }

                    // A half width of 0, as for 20 Hz with b = 3 (20/4.32/20/2 ≈ 0.12), leaves an
                    // empty window, and the raw value is kept.
                    if (range == 0)
                    {
                        frequencyResponse[j] = gridBeamMagnitude[j];
                    }
                    else
                    {
                        frequencyResponse[j] = Math.Round(frequencyResponse[j] / range, 1);
                    }
                }
            }

            else
            {
                frequencyResponse = gridBeamMagnitude;
            }

            // Fläche samt Linien zeichnen
            frequencyPlotArea.Points.Add(new DataPoint(frequencyAxis.Minimum, 0));
            for (var i = 0; i < FrequencySteps; i++)
            {
                frequencyPlotArea.Points.Add(new DataPoint(loudspeakerCharacteristics.FrequencyBins[i],
                                                           frequencyResponse[i]));
            }

            frequencyPlotArea.Points.Add(new DataPoint(frequencyAxis.Maximum, 0));

            plotModelFrequencyPlot.Series.Add(frequencyPlotArea);

            // New axis objects are created so each rebuilt plot has its own axes. frequencyAxis is
            // the same field initializePlots used for the output magnitude plot, so after this it
            // no longer refers to that plot's axis.
            SPLAxis = new LinearAxis
                      {
                              Maximum = 110,
                              Minimum = 60,
                              MaximumRange = 40,
                              MinimumRange = 40,
                              AbsoluteMaximum = 130,

                              Title = Resources.SPLWithUnit,
                              Position = AxisPosition.Left,
                              MajorGridlineStyle = LineStyle.Solid,
                              MajorStep = 10,
                              MinorGridlineStyle = LineStyle.Solid,
                              MinorStep = 2,
                              IsZoomEnabled = false
                      };
            // The frequency plot spans 100 Hz to 16 kHz, fixed.
            frequencyAxis = new LogarithmicAxis
                            {
                                    Minimum = 100,
                                    Maximum = 16000,

                                    AbsoluteMinimum = 100,
                                    AbsoluteMaximum = 16000,
                                    Title = Resources.FrequencyWithUnit,
                                    Position = AxisPosition.Bottom,
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Solid,
                                    IsZoomEnabled = false
                            };
            try
            {
                plotModelFrequencyPlot.Axes.Add(frequencyAxis);
                plotModelFrequencyPlot.Axes.Add(SPLAxis);
            }
            catch (Exception e)
            {
                // Wenn mehrmals hintereinander auf Update gedrückt wird, um die Aktualisierung zu forcieren,
                // kracht es hier beim 2. Mal weil die Achsen schon im PlotModell sind.
                // Wegen dynamischer Skalierung der Achsen muss sie jedes Mal neu erstellt werden.
            }

            // The field was assigned directly, so the change event is raised here by hand.
            OnPropertyChanged("PlotModelFrequencyPlot");
        }

        /// <summary>
        /// Builds a new side-view plot from the results of updateBeamSideViewPlot. It holds a heat
        /// map of gridAmplitude, the listening-height line, the enclosure shapes, the receiver
        /// marker, the tilt line, one ray per beam, edge rays for beams with a non-zero
        /// OpeningAngleDelay, and an ellipse per driver. It also sets plotTitle, which
        /// updateBeamSPLPlot reuses.
        /// </summary>
        public void updateBeamSideViewPlotModel()
        {
            // NormalBrush from the application resources supplies the legend background colour.
            var fontColor = (SolidColorBrush) Application.Current.Resources["NormalBrush"];

            // Architekturaxen
            
            switch(simulationType) {
              // The title names the simulation mode; in Broadband it carries no centre frequency.
              case SimulationTypeEnum.Single:
                plotTitle = "2D-" + Resources.BeamCharacteristic + " " + Resources.ForSingleFrequency + " " +
                    beamPlotFrequency + "Hz";
              break;
              case SimulationTypeEnum.SingleOct:
                plotTitle = "2D-" + Resources.BeamCharacteristic + " " + Resources.ForSingleOctAround + " " +
                    beamPlotFrequency + "Hz";
              break;
              case SimulationTypeEnum.ThirdOct:
                plotTitle = "2D-" + Resources.BeamCharacteristic + " " + Resources.ForThirdOctAround + " " +
                    beamPlotFrequency + "Hz";
              break;
              case SimulationTypeEnum.Broadband:
                plotTitle = "2D-" + Resources.BeamCharacteristic + " " + Resources.Broadband;
              break;
            }
            
            plotModelBeamSideView = new PlotModel
                                    {
                                            Title = plotTitle,
                                            TitleFontSize = 15,
                                            Background = OxyColors.Transparent,
                                            PlotAreaBackground = OxyColors.Transparent,
                                            LegendPlacement = LegendPlacement.Inside,
                                            LegendPosition = LegendPosition.RightTop,
                                            LegendOrientation = LegendOrientation.Vertical,
                                            LegendBorderThickness = 1,
                                            LegendBorder = OxyColors.Black,
                                            LegendBackground = OxyColor.FromRgb(fontColor.Color.R,
                                                                                fontColor.Color.G, fontColor.Color.B),
                                            IsLegendVisible = true
                                    };
            // The axes span exactly 0 to the audience depth and height and cannot be zoomed. The
            // heat map uses the same extents, so grid points land at their positions in metres.
            xAxisDepth = new LinearAxis
                         {
                                 Key = "xaxis",
                                 Position = AxisPosition.Bottom,
                                 Minimum = 0,
                                 AbsoluteMinimum = 0,
                                 Maximum = CurrentPreset.AudienceParameters.Depth,
                                 AbsoluteMaximum = CurrentPreset.AudienceParameters.Depth,
                                 Title = Resources.DepthWithUnit,
                                 IsZoomEnabled = false
                         };

            yAxisHeight = new LinearAxis
                          {
                                  Key = "yaxis",
                                  Position = AxisPosition.Left,
                                  Minimum = 0,
                                  AbsoluteMinimum = 0,
                                  Maximum = CurrentPreset.AudienceParameters.Height,
                                  AbsoluteMaximum = CurrentPreset.AudienceParameters.Height,
                                  Title = Resources.HeightWithUnit,
                                  IsZoomEnabled = false
                          };

            // Colourcoating
            colorbarAxis = new LinearColorAxis
                           {
                                   Palette = OxyPalettes.Jet(1000),
                                   Maximum = (DataSheet as BeamDataSheet).SpeakerSensitivity + 12,
                                   Minimum = (DataSheet as BeamDataSheet).SpeakerSensitivity - 30,
                                   AbsoluteMinimum = 40,
                                   AbsoluteMaximum = 130,
                                   MajorTickSize = 30,
                                   IsAxisVisible = true,
                                   // Axis will be displayed
                                   Position = AxisPosition.Right,
                                   // Axis will be displayed at the right of the plot
                                   Title = Resources.SPLWithUnit,
                                   TitleFontSize = 0.01
                           };

            // The colour scale spans SpeakerSensitivity - 30 to SpeakerSensitivity + 12 dB, so a
            // sensitivity of 90 gives 60 to 102. The axes are added in the order depth, height,
            // colour bar, and updateBeamSPLPlot reads them back as Axes[0] and Axes[2].
            try
            {
                plotModelBeamSideView.Axes.Add(xAxisDepth);
                plotModelBeamSideView.Axes.Add(yAxisHeight);
                plotModelBeamSideView.Axes.Add(colorbarAxis);
            }
            catch (Exception e)
            {
                // Wenn mehrmals hintereinander auf Update gedrückt wird, um die Aktualisierung zu forcieren,
                // kracht es hier beim 2. Mal weil die Achsen schon im PlotModell sind.
                // Wegen dynamischer Skalierung der Achsen muss sie jedes Mal neu erstellt werden.
            }

            // Flächenamplitude zeichnen
            var heatMapSeries = new HeatMapSeries
                                {
                                        X0 = 0,
                                        X1 = CurrentPreset.AudienceParameters.Depth,
                                        Y0 = 0,
                                        Y1 = CurrentPreset.AudienceParameters.Height,
                                        Interpolate = true,
                                        RenderMethod = HeatMapRenderMethod.Bitmap,
                                        Data = gridAmplitude,
                                        CoordinateDefinition = HeatMapCoordinateDefinition.Center
                                };

            // With centred coordinates, grid point (i, j) is drawn at (i·0.1 m, j·0.1 m), the
            // first index running along depth.
            plotModelBeamSideView.Series.Add(heatMapSeries);

            // Hörerhöhe zeichnen
            var listeningHeightPlotLine = new LineSeries
                                          {
                                                  Color = listeningColor,
                                                  StrokeThickness = 2,
                                                  LineStyle = LineStyle.Dash,
                                                  Title = Resources.ListeningHeight
                                          };
            // The line runs from x = 0 to 200 m at the listening height stored by
            // updateBeamSideViewPlot.
            listeningHeightPlotLine.Points.Add(new DataPoint(0, listeningHeightEndpoint.Y));
            listeningHeightPlotLine.Points.Add(new DataPoint(listeningHeightEndpoint.X,
                                                             listeningHeightEndpoint.Y));
            plotModelBeamSideView.Series.Add(listeningHeightPlotLine);

            // Lautsprecher-Umriss für Objekt im Bewegungszustand zeichnen
            var normalLoudspeakerPositionPlotArea = new PolygonAnnotation();
            normalLoudspeakerPositionPlotArea.Fill = OxyColors.Gray;
            // The filled grey electronics strip is added before the transparent enclosure outline,
            // so the outline is drawn over it.
            normalLoudspeakerPositionPlotArea.Points.AddRange(electronicsCornerPoints.Select(p => new DataPoint(p.X, p.Y)));
            plotModelBeamSideView.Annotations.Add(normalLoudspeakerPositionPlotArea);

            var loudspeakerPositionPlotArea = new PolygonAnnotation();
            loudspeakerPositionPlotArea.Fill = OxyColors.Transparent;
            loudspeakerPositionPlotArea.Stroke = OxyColors.White;
            loudspeakerPositionPlotArea.StrokeThickness = 1;
            loudspeakerPositionPlotArea.Points.AddRange(loudspeakerCornerPoints.Select(p => new DataPoint(p.X, p.Y)));
            plotModelBeamSideView.Annotations.Add(loudspeakerPositionPlotArea);

            // Empfängerposition einzeichnen
            var receiverPositionPlot = new PointAnnotation();
            receiverPositionPlot.Fill = OxyColors.Black;
            receiverPositionPlot.Stroke = OxyColors.Black;
            receiverPositionPlot.StrokeThickness = 1;
            // The marker shows the point that updateBeamFrequencyPlot evaluates.
            receiverPositionPlot.X = FrequencyPlotDistance;
            receiverPositionPlot.Y = CurrentPreset.AudienceParameters.ListeningHeight;
            receiverPositionPlot.Text = Resources.Receiver;
            plotModelBeamSideView.Annotations.Add(receiverPositionPlot);

            // Verkippung einzeichnen
            var mechTiltAnglePlot = new LineSeries
                                    {
                                            Color = OxyColors.Black,
                                            StrokeThickness = 2,
                                            LineStyle = LineStyle.Dot,
                                            Title = Resources.MechTiltAngle
                                    };
            // The tilt line runs from the column midpoint to the tilt end point, 200 m along the
            // tilt direction.
            mechTiltAnglePlot.Points.Add(new DataPoint(acousticCenter.X, acousticCenter.Y));
            mechTiltAnglePlot.Points.Add(new DataPoint(tiltAngleEndPoint.X, tiltAngleEndPoint.Y));
            plotModelBeamSideView.Series.Add(mechTiltAnglePlot);

            // Beam rays use the points computed for the same beam count; for counts other than 1
            // to 4 no rays are drawn.
            switch (CurrentPreset.BeamParameters.Beams.Count)
            {
                case 1:
                    var beamAngle1 = new LineSeries
                                     {
                                             Color = angleColor1,
                                             StrokeThickness = angleStrokeThickness,
                                             Title = Resources.BeamAngle
                                     };
                    beamAngle1.Points.Add(new DataPoint(beamAngle1StartPoint.X, beamAngle1StartPoint.Y));
                    beamAngle1.Points.Add(new DataPoint(beamAngle1EndPoint.X, beamAngle1EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle1);
                    break;
                case 2:
                    var beamAngle1_1 = new LineSeries
                                       {
                                               Color = angleColor1,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 1"
                                       };
                    beamAngle1_1.Points.Add(new DataPoint(beamAngle1StartPoint.X, beamAngle1StartPoint.Y));
                    beamAngle1_1.Points.Add(new DataPoint(beamAngle1EndPoint.X, beamAngle1EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle1_1);

                    var beamAngle1_2 = new LineSeries
                                       {
                                               Color = angleColor2,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 2"
                                       };
                    beamAngle1_2.Points.Add(new DataPoint(beamAngle2StartPoint.X, beamAngle2StartPoint.Y));
                    beamAngle1_2.Points.Add(new DataPoint(beamAngle2EndPoint.X, beamAngle2EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle1_2);

                    break;

                case 3:
                    var beamAngle2_1 = new LineSeries
                                       {
                                               Color = angleColor1,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 1"
                                       };
                    beamAngle2_1.Points.Add(new DataPoint(beamAngle1StartPoint.X, beamAngle1StartPoint.Y));
                    beamAngle2_1.Points.Add(new DataPoint(beamAngle1EndPoint.X, beamAngle1EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle2_1);

                    var beamAngle2_2 = new LineSeries
                                       {
                                               Color = angleColor2,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 2"
                                       };
                    beamAngle2_2.Points.Add(new DataPoint(beamAngle2StartPoint.X, beamAngle2StartPoint.Y));
                    beamAngle2_2.Points.Add(new DataPoint(beamAngle2EndPoint.X, beamAngle2EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle2_2);

                    var beamAngle2_3 = new LineSeries
                                       {
                                               Color = angleColor3,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 3"
                                       };
                    beamAngle2_3.Points.Add(new DataPoint(beamAngle3StartPoint.X, beamAngle3StartPoint.Y));
                    beamAngle2_3.Points.Add(new DataPoint(beamAngle3EndPoint.X, beamAngle3EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle2_3);

                    break;

                case 4:

                    var beamAngle3_1 = new LineSeries
                                       {
                                               Color = angleColor1,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 1"
                                       };
                    beamAngle3_1.Points.Add(new DataPoint(beamAngle1StartPoint.X, beamAngle1StartPoint.Y));
                    beamAngle3_1.Points.Add(new DataPoint(beamAngle1EndPoint.X, beamAngle1EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle3_1);

                    var beamAngle3_2 = new LineSeries
                                       {
                                               Color = angleColor2,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 2"
                                       };
                    beamAngle3_2.Points.Add(new DataPoint(beamAngle2StartPoint.X, beamAngle2StartPoint.Y));
                    beamAngle3_2.Points.Add(new DataPoint(beamAngle2EndPoint.X, beamAngle2EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle3_2);

                    var beamAngle3_3 = new LineSeries
                                       {
                                               Color = angleColor3,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 3"
                                       };
                    beamAngle3_3.Points.Add(new DataPoint(beamAngle3StartPoint.X, beamAngle3StartPoint.Y));
                    beamAngle3_3.Points.Add(new DataPoint(beamAngle3EndPoint.X, beamAngle3EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle3_3);

                    var beamAngle3_4 = new LineSeries
                                       {
                                               Color = angleColor4,
                                               StrokeThickness = angleStrokeThickness,
                                               Title = Resources.BeamAngle + " 4"
                                       };
                    beamAngle3_4.Points.Add(new DataPoint(beamAngle4StartPoint.X, beamAngle4StartPoint.Y));
                    beamAngle3_4.Points.Add(new DataPoint(beamAngle4EndPoint.X, beamAngle4EndPoint.Y));
                    plotModelBeamSideView.Series.Add(beamAngle3_4);

                    break;
            }

            // An edge pair is drawn only for beams whose OpeningAngleDelay is non-zero. The second
            // line of each pair is kept out of the legend, so each beam shows a single legend
            // entry for its opening angle.
            switch (CurrentPreset.BeamParameters.Beams.Count)
            {
                case 1:
                    if (CurrentPreset.BeamParameters.Beams[0].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle1_1Top = new LineSeries
                                                     {
                                                             Color = angleColor1,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle
                                                     };
                        beamOpeningAngle1_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopStartPoint.X,
                                                                        beamOpeningAngle1TopStartPoint.Y));
                        beamOpeningAngle1_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopEndPoint.X,
                                                                        beamOpeningAngle1TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_1Top);

                        var beamOpeningAngle1_1Bottom = new LineSeries
                                                        {
                                                                Color = angleColor1,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle1_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomStartPoint.X,
                                                                           beamOpeningAngle1BottomStartPoint.Y));
                        beamOpeningAngle1_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomEndPoint.X,
                                                                           beamOpeningAngle1BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_1Bottom);
                    }
                    break;

                case 2:
                    if (CurrentPreset.BeamParameters.Beams[0].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle1_1Top = new LineSeries
                                                     {
                                                             Color = angleColor1,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 1"
                                                     };
                        beamOpeningAngle1_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopStartPoint.X,
                                                                        beamOpeningAngle1TopStartPoint.Y));
                        beamOpeningAngle1_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopEndPoint.X,
                                                                        beamOpeningAngle1TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_1Top);

                        var beamOpeningAngle1_1Bottom = new LineSeries
                                                        {
                                                                Color = angleColor1,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle1_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomStartPoint.X,
                                                                           beamOpeningAngle1BottomStartPoint.Y));
                        beamOpeningAngle1_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomEndPoint.X,
                                                                           beamOpeningAngle1BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_1Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[1].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle1_2Top = new LineSeries
                                                     {
                                                             Color = angleColor2,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 2"
                                                     };
                        beamOpeningAngle1_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopStartPoint.X,
                                                                        beamOpeningAngle2TopStartPoint.Y));
                        beamOpeningAngle1_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopEndPoint.X,
                                                                        beamOpeningAngle2TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_2Top);

                        var beamOpeningAngle1_2Bottom = new LineSeries
                                                        {
                                                                Color = angleColor2,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle1_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomStartPoint.X,
                                                                           beamOpeningAngle2BottomStartPoint.Y));
                        beamOpeningAngle1_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomEndPoint.X,
                                                                           beamOpeningAngle2BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle1_2Bottom);
                    }

                    break;

                case 3:
                    if (CurrentPreset.BeamParameters.Beams[0].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle2_1Top = new LineSeries
                                                     {
                                                             Color = angleColor1,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 1"
                                                     };
                        beamOpeningAngle2_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopStartPoint.X,
                                                                        beamOpeningAngle1TopStartPoint.Y));
                        beamOpeningAngle2_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopEndPoint.X,
                                                                        beamOpeningAngle1TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_1Top);

                        var beamOpeningAngle2_1Bottom = new LineSeries
                                                        {
                                                                Color = angleColor1,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle2_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomStartPoint.X,
                                                                           beamOpeningAngle1BottomStartPoint.Y));
                        beamOpeningAngle2_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomEndPoint.X,
                                                                           beamOpeningAngle1BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_1Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[1].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle2_2Top = new LineSeries
                                                     {
                                                             Color = angleColor2,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 2"
                                                     };
                        beamOpeningAngle2_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopStartPoint.X,
                                                                        beamOpeningAngle2TopStartPoint.Y));
                        beamOpeningAngle2_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopEndPoint.X,
                                                                        beamOpeningAngle2TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_2Top);

                        var beamOpeningAngle2_2Bottom = new LineSeries
                                                        {
                                                                Color = angleColor2,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle2_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomStartPoint.X,
                                                                           beamOpeningAngle2BottomStartPoint.Y));
                        beamOpeningAngle2_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomEndPoint.X,
                                                                           beamOpeningAngle2BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_2Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[2].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle2_3Top = new LineSeries
                                                     {
                                                             Color = angleColor3,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 3"
                                                     };
                        beamOpeningAngle2_3Top.Points.Add(new DataPoint(beamOpeningAngle3TopStartPoint.X,
                                                                        beamOpeningAngle3TopStartPoint.Y));
                        beamOpeningAngle2_3Top.Points.Add(new DataPoint(beamOpeningAngle3TopEndPoint.X,
                                                                        beamOpeningAngle3TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_3Top);

                        var beamOpeningAngle2_3Bottom = new LineSeries
                                                        {
                                                                Color = angleColor3,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle2_3Bottom.Points.Add(new DataPoint(beamOpeningAngle3BottomStartPoint.X,
                                                                           beamOpeningAngle3BottomStartPoint.Y));
                        beamOpeningAngle2_3Bottom.Points.Add(new DataPoint(beamOpeningAngle3BottomEndPoint.X,
                                                                           beamOpeningAngle3BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle2_3Bottom);
                    }

                    break;

                case 4:

                    if (CurrentPreset.BeamParameters.Beams[0].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle3_1Top = new LineSeries
                                                     {
                                                             Color = angleColor1,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 1"
                                                     };
                        beamOpeningAngle3_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopStartPoint.X,
                                                                        beamOpeningAngle1TopStartPoint.Y));
                        beamOpeningAngle3_1Top.Points.Add(new DataPoint(beamOpeningAngle1TopEndPoint.X,
                                                                        beamOpeningAngle1TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_1Top);

                        var beamOpeningAngle3_1Bottom = new LineSeries
                                                        {
                                                                Color = angleColor1,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle3_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomStartPoint.X,
                                                                           beamOpeningAngle1BottomStartPoint.Y));
                        beamOpeningAngle3_1Bottom.Points.Add(new DataPoint(beamOpeningAngle1BottomEndPoint.X,
                                                                           beamOpeningAngle1BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_1Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[1].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle3_2Top = new LineSeries
                                                     {
                                                             Color = angleColor2,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 2"
                                                     };
                        beamOpeningAngle3_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopStartPoint.X,
                                                                        beamOpeningAngle2TopStartPoint.Y));
                        beamOpeningAngle3_2Top.Points.Add(new DataPoint(beamOpeningAngle2TopEndPoint.X,
                                                                        beamOpeningAngle2TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_2Top);

                        var beamOpeningAngle3_2Bottom = new LineSeries
                                                        {
                                                                Color = angleColor2,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle3_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomStartPoint.X,
                                                                           beamOpeningAngle2BottomStartPoint.Y));
                        beamOpeningAngle3_2Bottom.Points.Add(new DataPoint(beamOpeningAngle2BottomEndPoint.X,
                                                                           beamOpeningAngle2BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_2Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[2].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle3_3Top = new LineSeries
                                                     {
                                                             Color = angleColor3,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 3"
                                                     };
                        beamOpeningAngle3_3Top.Points.Add(new DataPoint(beamOpeningAngle3TopStartPoint.X,
                                                                        beamOpeningAngle3TopStartPoint.Y));
                        beamOpeningAngle3_3Top.Points.Add(new DataPoint(beamOpeningAngle3TopEndPoint.X,
                                                                        beamOpeningAngle3TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_3Top);

                        var beamOpeningAngle3_3Bottom = new LineSeries
                                                        {
                                                                Color = angleColor3,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle3_3Bottom.Points.Add(new DataPoint(beamOpeningAngle3BottomStartPoint.X,
                                                                           beamOpeningAngle3BottomStartPoint.Y));
                        beamOpeningAngle3_3Bottom.Points.Add(new DataPoint(beamOpeningAngle3BottomEndPoint.X,
                                                                           beamOpeningAngle3BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_3Bottom);
                    }

                    if (CurrentPreset.BeamParameters.Beams[3].OpeningAngleDelay != 0)
                    {
                        var beamOpeningAngle3_4Top = new LineSeries
                                                     {
                                                             Color = angleColor4,
                                                             StrokeThickness = openingAngleStrokeThickness,
                                                             LineStyle = LineStyle.DashDot,
                                                             Title = Resources.BeamOpeningAngle + " 4"
                                                     };
                        beamOpeningAngle3_4Top.Points.Add(new DataPoint(beamOpeningAngle4TopStartPoint.X,
                                                                        beamOpeningAngle4TopStartPoint.Y));
                        beamOpeningAngle3_4Top.Points.Add(new DataPoint(beamOpeningAngle4TopEndPoint.X,
                                                                        beamOpeningAngle4TopEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_4Top);

                        var beamOpeningAngle3_4Bottom = new LineSeries
                                                        {
                                                                Color = angleColor4,
                                                                StrokeThickness = openingAngleStrokeThickness,
                                                                LineStyle = LineStyle.DashDot,
                                                                Title = Resources.BeamOpeningAngle,
                                                                RenderInLegend = false
                                                        };
                        beamOpeningAngle3_4Bottom.Points.Add(new DataPoint(beamOpeningAngle4BottomStartPoint.X,
                                                                           beamOpeningAngle4BottomStartPoint.Y));
                        beamOpeningAngle3_4Bottom.Points.Add(new DataPoint(beamOpeningAngle4BottomEndPoint.X,
                                                                           beamOpeningAngle4BottomEndPoint.Y));
                        plotModelBeamSideView.Series.Add(beamOpeningAngle3_4Bottom);
                    }

                    break;
            }

            // Each driver is drawn as an ellipse one spacing high and 90 % of the enclosure depth
            // wide, centred on its position.
            foreach (var p in loudspeakerPositions)
            {
                var loudspeakerPositionPoint = new EllipseAnnotation();
                loudspeakerPositionPoint.Fill = OxyColors.Transparent;
                loudspeakerPositionPoint.Stroke = OxyColors.White;
                loudspeakerPositionPoint.StrokeThickness = 1;
                loudspeakerPositionPoint.Height = (DataSheet as BeamDataSheet).SpeakerSpacing;
                loudspeakerPositionPoint.Width = (DataSheet as BeamDataSheet).EnclosureDepth * 0.9;
                loudspeakerPositionPoint.X = p.X;
                loudspeakerPositionPoint.Y = p.Y;
                plotModelBeamSideView.Annotations.Add(loudspeakerPositionPoint);
            }

            // Assigning through the property raises the change event, so the view binds to the new
            // model.
            PlotModelBeamSideView = plotModelBeamSideView;
        }

        /// <summary>
        /// Recomputes the simulated bins, then the grid and geometry, then rebuilds the side view,
        /// the SPL line and the frequency plot, in the order their inputs require. Any exception
        /// stops the remaining steps and is dropped, so the plots not yet rebuilt keep their
        /// previous models.
        /// </summary>
        public void updatePlots()
        {
            updateSimulationParameters();

            try
            {
                updateBeamSideViewPlot();
                updateBeamSideViewPlotModel();
                updateBeamSPLPlot();
                updateBeamFrequencyPlot();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plots the level along the listening height: the gridAmplitude row nearest that height,
        /// one point per 0.1 m of depth. Its axes copy the side view's depth axis and take the
        /// level range from the colour scale's maximum, so it must run after
        /// updateBeamSideViewPlotModel.
        /// </summary>
        public void updateBeamSPLPlot()
        {
            // Uses the plotTitle set by updateBeamSideViewPlotModel in the same updatePlots pass.
            plotModelBeamSPL = new PlotModel
                               {
                                       Title = plotTitle,
                                       TitleFontSize = 15
                               };
            plotModelBeamSPL.Background = OxyColors.Transparent;
            plotModelBeamSPL.PlotAreaBackground = OxyColors.Transparent;
            // The level axis shows the top 40 dB of the colour scale; for example, 102 down to 62.
            SPLAxis = new LinearAxis
                      {
                              Maximum = plotModelBeamSideView.Axes[2].Maximum,
                              Minimum = plotModelBeamSideView.Axes[2].Maximum - 40,
                              MaximumRange = 40,
                              MinimumRange = 40,

                              AbsoluteMaximum = 130,
                              Title = Resources.SPLWithUnit,
                              Position = AxisPosition.Left,
                              MajorGridlineStyle = LineStyle.Solid,
                              MajorStep = 10,
                              MinorGridlineStyle = LineStyle.Solid,
                              MinorStep = 2,
                              IsZoomEnabled = false
                      };
            // The distance axis copies the side view's depth axis limits, so both plots line up in
            // metres.
            distanceAxis = new LinearAxis
                           {
                                   Minimum = plotModelBeamSideView.Axes[0].Minimum,
                                   Maximum = plotModelBeamSideView.Axes[0].Maximum,
                                   AbsoluteMinimum = plotModelBeamSideView.Axes[0].AbsoluteMinimum,
                                   AbsoluteMaximum = plotModelBeamSideView.Axes[0].AbsoluteMaximum,
                                   Title = Resources.DepthWithUnit,
                                   Position = AxisPosition.Bottom,
                                   MajorGridlineStyle = LineStyle.Solid,
                                   MinorGridlineStyle = LineStyle.Solid,
                                   IsZoomEnabled = false
                           };
            plotModelBeamSPL.Axes.Add(distanceAxis);
            plotModelBeamSPL.Axes.Add(SPLAxis);

            var listeningPlotArea = new AreaSeries
                                    {
                                            Color = listeningColor
                                    };
            // The row index rounds the height to the grid, so 1.2 m gives 12. A listening height
            // above the audience height makes the index run outside the array, which throws and
            // ends in updatePlots' catch.
            var coefficientHeight = (int) Math.Round(CurrentPreset.AudienceParameters.ListeningHeight / yStepsize);
            var length = (int) Math.Ceiling(CurrentPreset.AudienceParameters.Depth / xStepsize) + 1;
            // Zero-level points at both ends close the filled area down to the axis.
            listeningPlotArea.Points.Add(new DataPoint(0, 0));
            for (var i = 0; i < length; i++)
            {
                    listeningPlotArea.Points.Add(new DataPoint(i * xStepsize, gridAmplitude[i, coefficientHeight]));
            }

            listeningPlotArea.Points.Add(new DataPoint((length - 1) * xStepsize, 0));

            plotModelBeamSPL.Series.Add(listeningPlotArea);

            // The field was assigned directly, so the change event is raised here by hand.
            OnPropertyChanged("PlotModelBeamSPL");
        }

        /// <summary>
        /// Queues a full redraw through updateAsync. The exception from the cancellation check is
        /// caught on the spot, so updatePlots runs either way.
        /// </summary>
        public void updatePlotsAsync()
        {
            updateAsync(() =>
                        {
                            if (cts != null)
                            {
                                try
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                }
                            }


                            updatePlots();
                        });
        }

        /// <summary>
        /// Queues an ADO gain update for the current preset, followed by a redraw and an output
        /// plot refresh. A cancellation or other exception inside the try skips only the gain
        /// update; updatePlots and UpdateOutputPlotSeries run after the try in every case.
        /// </summary>
        public void updateGainsAndPlotAsync()
        {
            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateADOGains();

                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            updatePlots();
                            UpdateOutputPlotSeries();
                        });
        }

        /// <summary>
        /// Same pattern as updateGainsAndPlotAsync, with the opening-angle filters recomputed
        /// instead of the gains.
        /// </summary>
        public void updateFiltersAndPlotAsync()
        {
            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateOpeningAngleFilters();

                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            updatePlots();
                            UpdateOutputPlotSeries();
                        });
        }


        /// <summary>
        /// Same pattern, recomputing the opening-angle delays before the redraw and the output plot
        /// refresh.
        /// </summary>
        public void updateOpeningDelaysAndPlotAsync()
        {
            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateOpeningAngleDelays();


                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            updatePlots();
                            UpdateOutputPlotSeries();
                        });
        }

        /// <summary>
        /// Same pattern, recomputing the focus-distance delays before the redraw and the output
        /// plot refresh.
        /// </summary>
        public void UpdateFocusDelaysAndPlotAsync()
        {
            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateFocusDistanceDelays();

                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            updatePlots();
                            UpdateOutputPlotSeries();
                        });
        }


        /// <summary>
        /// Queues a tilt-angle delay update and a redraw. Here both sit inside the try, so a
        /// cancellation before the redraw skips it, and no output plot refresh follows.
        /// </summary>
        public void UpdateDelaysAndPlotAsync()
        {
            updateAsync(() =>
                        {
                            try
                            {
                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                CurrentPreset.updateTiltAngleDelays();

                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }

                                updatePlots();

                                if (cts != null)
                                {
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
        }

        #endregion
    }
}
