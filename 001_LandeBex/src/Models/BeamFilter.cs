using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LandeBex.Enums;
using LandeBex.Properties;
using LandeBex.Utils;
using LandeBex.Utilities;
using MessageBox = System.Windows.MessageBox;

namespace LandeBex.Models;

/// <summary>
/// Template filter mirrored onto every output of the parent's outputs; each setter fans the value
/// out to one real Filter per output, so all outputs stay identical.
/// </summary>
public class BeamFilter : INotifyPropertyChanged
{
    private double gain;

    private int frequency = 1000;

    /// <summary>
    /// Up to four IIR slot numbers taken from the parent; a crossover uses one slot per 12
    /// dB/octave, so 48 dB/octave fills all four.
    /// </summary>
    private readonly int[] number = new int[4];

    private double qualityFactor = 0.707;

    private bool showCharacteristic;

    private bool showSlope;

    private bool activated = true;

    protected CharacteristicEnum characteristic;

    protected bool showQualityFactor = true;

    private bool showGain = true;

    private SlopeEnum slope = SlopeEnum._12dbPerOctave;

    private List<Filter> filters = [];

    private bool isProtected;

    /// <summary>
    /// With createRealFilters false, no per-output filters exist, and the QualityFactorMin/Max
    /// getters would then dereference a null first filter.
    /// </summary>
    public BeamFilter(Filter.KindEnum kind, TemplateFilterEnum type, BeamEqualizer parent, bool createRealFilters)
    {
        Kind = kind;
        Parent = parent;
        Type = type;
        // Only IIR templates take a slot at construction; FIR kinds never touch the parent's IIR
        // count.
        if (kind == Filter.KindEnum.IIRFilter)
        {
            number[0] = parent.getIIRBeamFilterNumber();
        }

        if (createRealFilters)
        {
            createFilters();
        }
    }

    public int Frequency
    {
        get => frequency;
        set
        {
            frequency = value;
            // LED timer is switched off while the per-output filters are updated and switched back
            // on afterwards; each setter keeps this off/on pair around its loop.
            var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            foreach (Filter filter in filters)
            {
                filter.Frequency = frequency;
            }

            message = new Message(Message.MessageType.controlLEDTimer, [true], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            OnPropertyChanged("Frequency");
        }
    }

    public Filter.KindEnum Kind { get; }

    public int[] Number => number;

    public double QualityFactor
    {
        get => qualityFactor;

        set
        {
            qualityFactor = value;
            var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            foreach (Filter filter in filters)
            {
                filter.QualityFactor = qualityFactor;
            }

            message = new Message(Message.MessageType.controlLEDTimer, [true], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            OnPropertyChanged("QualityFactor");
        }
    }

    /// <summary>
    /// Min and max come from the first real filter; every filter is built from the same template,
    /// so the first stands for all.
    /// </summary>
    public double QualityFactorMin => filters.FirstOrDefault().QualityFactorMin;

    public double QualityFactorMax => filters.FirstOrDefault().QualityFactorMax;

    public double Gain
    {
        get => gain;
        set
        {
            gain = value;
            var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            foreach (Filter filter in filters)
            {
                filter.Gain = gain;
            }

            message = new Message(Message.MessageType.controlLEDTimer, [true], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            OnPropertyChanged("Gain");
        }
    }

    public bool Activated
    {
        get => activated;
        set
        {
            activated = value;
            var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            foreach (Filter filter in filters)
            {
                filter.Activated = activated;
            }

            message = new Message(Message.MessageType.controlLEDTimer, [true], []);
            Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            OnPropertyChanged("Activated");
        }
    }

    public TemplateFilterEnum Type { get; }

    public bool ShowQualityFactor
    {
        get => showQualityFactor;
        set
        {
            showQualityFactor = value;
            OnPropertyChanged("ShowQualityFactor");
        }
    }

    public bool ShowGain
    {
        get => showGain;
        set
        {
            showGain = value;
            OnPropertyChanged("ShowGain");
        }
    }

    public bool ShowCharacteristic
    {
        get => showCharacteristic;
        set
        {
            showCharacteristic = value;
            OnPropertyChanged("ShowCharacteristic");
        }
    }

    public bool ShowSlope
    {
        get => showSlope;
        set
        {
            showSlope = value;
            // Raises the "ShowCrossoverCharacteristic" notification rather than "ShowSlope", so
            // bindings must listen on that name.
            OnPropertyChanged("ShowCrossoverCharacteristic");
        }
    }

    public CharacteristicEnum Characteristic
    {
        get => characteristic;
        set
        {
            // Characteristic only reaches the real filters for crossover templates; for other
            // types the property change is still raised but nothing is stored.
            if (Type is TemplateFilterEnum.Lowpass or TemplateFilterEnum.Highpass)
            {
                characteristic = value;
                var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
                Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
                foreach (Crossover filter in filters.Cast<Crossover>())
                {
                    filter.Characteristic = characteristic;
                }

                message = new Message(Message.MessageType.controlLEDTimer, [true], []);
                Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
            }

            OnPropertyChanged("Characteristic");
        }
    }

    public SlopeEnum Slope
    {
        get => slope;
        set
        {
            if (Type is TemplateFilterEnum.Lowpass or TemplateFilterEnum.Highpass)
            {
                if (Kind == Filter.KindEnum.IIRFilter)
                {
                    var message = new Message(Message.MessageType.controlLEDTimer, [false], []);
                    Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
                    // A slope increase is allowed only when the step difference fits into the
                    // remaining free IIR filters of the device; a decrease always passes. Example:
                    // going from 12 to 36 dB/octave is a difference of 2, so it needs at least 2
                    // free filters.
                    if ((value - slope <= Parent.Parent.BeamParameters.BeamPreset.getDatasheet().NumberOfIIRFilters - Parent.readIIRBeamFilterNumber()) || (value < slope))
                    {
                        // Slots held so far are released before new ones are taken, so the count
                        // read above includes this filter's own slots only before this call.
                        Parent.freeIIRNumber(this);
                        slope = value;
                        foreach (Crossover filter in filters.Cast<Crossover>())
                        {
                            filter.Slope = slope;
                        }

                        Filter filter2 = filters.FirstOrDefault();
                        if (filter2 is CrossoverLowpass)
                        {
                            switch (slope)
                            {
                                case SlopeEnum._12dbPerOctave:
                                {
                                    foreach (CrossoverLowpass filter3 in filters.Cast<CrossoverLowpass>())
                                    {
                                        // The order passed on is twice the number of slots; here
                                        // order 2 takes one slot, and 4, 6 and 8 take two, three
                                        // and four.
                                        filter3.changeCrossoverLowpass(2, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._24dbPerOctave:
                                {
                                    foreach (CrossoverLowpass filter3 in filters.Cast<CrossoverLowpass>())
                                    {
                                        filter3.changeCrossoverLowpass(4, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._36dbPerOctave:
                                {
                                    foreach (CrossoverLowpass filter3 in filters.Cast<CrossoverLowpass>())
                                    {
                                        filter3.changeCrossoverLowpass(6, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    number[2] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._48dbPerOctave:
                                {
                                    foreach (CrossoverLowpass filter3 in filters.Cast<CrossoverLowpass>())
                                    {
                                        filter3.changeCrossoverLowpass(8, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    number[2] = Parent.getIIRBeamFilterNumber();
                                    number[3] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                            }
                        }
                        else if (filter2 is CrossoverHighpass)
                        {
                            switch (slope)
                            {
                                case SlopeEnum._12dbPerOctave:
                                {
                                    foreach (CrossoverHighpass filter3 in filters.Cast<CrossoverHighpass>())
                                    {
                                        filter3.changeCrossoverHighpass(2, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._24dbPerOctave:
                                {
                                    foreach (CrossoverHighpass filter3 in filters.Cast<CrossoverHighpass>())
                                    {
                                        filter3.changeCrossoverHighpass(4, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._36dbPerOctave:
                                {
                                    foreach (CrossoverHighpass filter3 in filters.Cast<CrossoverHighpass>())
                                    {
                                        filter3.changeCrossoverHighpass(6, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    number[2] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                                case SlopeEnum._48dbPerOctave:
                                {
                                    foreach (CrossoverHighpass filter3 in filters.Cast<CrossoverHighpass>())
                                    {
                                        filter3.changeCrossoverHighpass(8, characteristic);
                                    }

                                    number[0] = Parent.getIIRBeamFilterNumber();
                                    number[1] = Parent.getIIRBeamFilterNumber();
                                    number[2] = Parent.getIIRBeamFilterNumber();
                                    number[3] = Parent.getIIRBeamFilterNumber();
                                    break;
                                }
                            }
                        }

                        // Visibility flags follow the first real filter, since changing the order
                        // can change which parameters apply.
                        if (filter2 != null)
                        {
                            ShowQualityFactor = filter2.ShowQualityFactor;
                            ShowCharacteristic = filter2.ShowCharacteristic;
                        }

                        message = new Message(Message.MessageType.controlLEDTimer, [true], []);
                        Parent.Parent.BeamParameters.BeamPreset.getDevice().sendMessage(message);
                    }
                    else
                    {
                        // The slope, filters and slots stay as they were; the LED timer was
                        // switched off above and is not switched back on in this branch.
                        MessageBox.Show(Resources.AllFiltersUsed, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    // Raised even when the change was refused, so bindings fall back to the
                    // unchanged slope.
                    OnPropertyChanged("Slope");
                }
            }
        }
    }

    public List<Filter> Filters
    {
        get => filters;
        set
        {
            filters = value;
            OnPropertyChanged("Filters");
        }
    }

    public bool IsProtected
    {
        get => isProtected;
        set
        {
            isProtected = value;
            foreach (Filter filter in filters)
            {
                filter.IsProtected = isProtected;
            }

            OnPropertyChanged("IsProtected");
        }
    }

    public BeamEqualizer Parent { get; }

    public void createFilters()
    {
        // One filter per output; with no outputs the list stays empty and the transfer-function
        // methods return NaN.
        foreach (Output output in Parent.Parent.Outputs)
        {
            Filter filter;
            switch (Type)
            {
                case TemplateFilterEnum.Lowpass:
                {
                    // Device messages are muted while the initializer sets several properties, so
                    // they do not go out one by one; the previous state is restored only if it was
                    // on.
                    bool messageActivated = output.Parent.GetSendMessagesActivated();
                    output.Parent.SetSendMessagesActivated(false);
                    filter = new CrossoverLowpass(Kind, output.Equalizer)
                    {
                        Frequency = frequency,
                        Slope = slope,
                        Characteristic = characteristic,
                    };
                    if (messageActivated)
                    {
                        output.Parent.SetSendMessagesActivated(true);
                    }

                    filter.Activated = activated;
                    break;
                }
                case TemplateFilterEnum.Highpass:
                {
                    bool messageActivated = output.Parent.GetSendMessagesActivated();
                    output.Parent.SetSendMessagesActivated(false);
                    filter = new CrossoverHighpass(Kind, output.Equalizer)
                    {
                        Frequency = frequency,
                        Slope = slope,
                        Characteristic = characteristic,
                    };
                    if (messageActivated)
                    {
                        output.Parent.SetSendMessagesActivated(true);
                    }

                    filter.Activated = activated;
                    break;
                }
                case TemplateFilterEnum.LowShelf:
                    filter = new LowShelf(Kind, frequency, qualityFactor, gain, activated, output.Equalizer);
                    break;
                case TemplateFilterEnum.HighShelf:
                    filter = new HighShelf(Kind, frequency, qualityFactor, gain, activated, output.Equalizer);
                    break;
                case TemplateFilterEnum.Peak:
                    filter = new PeakFilter(Kind, frequency, qualityFactor, gain, activated, output.Equalizer);
                    break;
                case TemplateFilterEnum.Allpass:
                    // Allpass is always IIR and brick-wall types are always FIR, whatever Kind
                    // says, yet the list they are added to is still chosen by Kind below.
                    filter = new Allpass(Filter.KindEnum.IIRFilter, frequency, qualityFactor, activated, output.Equalizer);
                    break;
                case TemplateFilterEnum.BrickLowpass:
                    filter = new BrickLowpass(Filter.KindEnum.FIRFilter, frequency, activated, output.Equalizer);
                    break;
                case TemplateFilterEnum.BrickHighpass:
                    filter = new BrickHighpass(Filter.KindEnum.FIRFilter, frequency, activated, output.Equalizer);
                    break;
                default:
                    // Any template type not listed above becomes a notch filter.
                    filter = new  NotchFilter(Kind, frequency, qualityFactor, activated, output.Equalizer);
                    break;
            }

            if (Kind == Filter.KindEnum.IIRFilter)
            {
                // Equalizer filter collections are changed on the UI thread, since this may run
                // from a worker thread and the collections are likely bound to the view.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    output.Equalizer.IIRFilters.Add(filter);
                });
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    output.Equalizer.FIRFilters.Add(filter);
                });
            }

            filters.Add(filter);
        }

        Filter filter3 = filters.FirstOrDefault();
        if (filter3 != null)
        {
            // Backing fields are set directly, so no change notifications are raised during
            // construction.
            showCharacteristic = filter3.ShowCharacteristic;
            showGain = filter3.ShowGain;
            showQualityFactor = filter3.ShowQualityFactor;
            showSlope = filter3.ShowSlope;
        }
    }

    public void Load(BeamFilter readBeamFilter)
    {
        // Order matters: Characteristic comes before Slope, because the slope change rebuilds the
        // crossovers with the characteristic current at that moment. Slope goes last because it
        // may be refused when slots run out.
        Activated = readBeamFilter.Activated;
        Characteristic = readBeamFilter.Characteristic;
        Frequency = readBeamFilter.Frequency;
        Gain = readBeamFilter.Gain;
        IsProtected = readBeamFilter.IsProtected;
        QualityFactor = readBeamFilter.QualityFactor;
        ShowCharacteristic = readBeamFilter.ShowCharacteristic;
        ShowGain = readBeamFilter.ShowGain;
        ShowQualityFactor = readBeamFilter.ShowQualityFactor;
        ShowSlope = readBeamFilter.ShowSlope;
        Slope = readBeamFilter.Slope;
    }

    public double transferFuncMagnitude(double frequency)
    {
        if (filters.Count == 0)
        {
            return double.NaN;
        }

        // The first filter stands for the template, since all copies share the same parameters.
        return filters[0].transferFuncMagnitude(frequency);
    }

    public double transferFuncPhase(double frequency)
    {
        if (filters.Count == 0)
        {
            return double.NaN;
        }

        return filters[0].transferFuncPhase(frequency);
    }

    public System.Numerics.Complex transferFuncValue(double frequency)
    {
        if (filters.Count == 0)
        {
            return double.NaN;
        }

        return System.Numerics.Complex.FromPolarCoordinates(filters[0].transferFuncMagnitude(frequency), filters[0].transferFuncPhase(frequency));
    }

    public void saveToFile(System.Xml.XmlWriter writer)
    {
        writer.WriteStartElement("BeamFilter");
        writer.WriteAttributeString("Type", Type.ToString());
        writer.WriteElementString("Activated", Activated.ToString().ToLower());
        writer.WriteElementString("Frequency", Frequency.ToString());
        if (Type is not TemplateFilterEnum.Lowpass and not TemplateFilterEnum.Highpass and not TemplateFilterEnum.BrickLowpass and not TemplateFilterEnum.BrickHighpass)
        {
            // A fixed en-GB culture writes a '.' decimal separator whatever the UI culture is, so
            // files read back the same way on every machine.
            writer.WriteElementString("QualityFactor", QualityFactor.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Gain", Gain.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
        }

        if (Type is TemplateFilterEnum.Lowpass or TemplateFilterEnum.Highpass)
        {
            writer.WriteElementString("Slope", Slope.ToString());
            writer.WriteElementString("Characteristic", Characteristic.ToString());
        }

        writer.WriteElementString("Protected", IsProtected.ToString().ToLower());
        writer.WriteEndElement();
    }

    [field: NonSerialized]
  public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

  protected void OnPropertyChanged(string propertyName)
  {
    this.PropertyChanged?.Invoke((object) this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
  }
}
