using System;
using System.Collections.Generic;
using System.IO;
using LandeBex;
using System.Xml.Serialization;
using LandeBex.Attributes;
using System.ComponentModel;
using LandeBex.Misc;

namespace LandeBex.Models
{
    /// <summary>
    /// XmlSerializer only knows the concrete subclasses listed in XmlInclude. A new DataSheet
    /// subclass must be added to this list, or serializing it through a DataSheet reference fails.
    /// </summary>
    [Serializable]
    // We must specify which types can be serialized by XmlSerializer
    [XmlInclude(typeof(MultiDataSheet))]
    [XmlInclude(typeof(BeamDataSheet))]
    public abstract class DataSheet : INotifyPropertyChanged
    {
        private string                  deviceType;
        private int                     defaultDeviceID;

        private string                  imageFileName;
        /// <summary>
        /// These two fields are protected so subclasses can read them directly. Writes made that
        /// way raise no PropertyChanged.
        /// </summary>
        protected int                   numberOfOutputs;
        protected int                   numberOfPresets;
        private bool                    dante;

        private string                  rmsVoltageMaxString;
        private List<double>            rmsVoltageMax;
        private string                  peakVoltageMaxString;
        private List<double>            peakVoltageMax;
        /// <summary>
        /// Each per-output list is paired with a semicolon-separated string. The string is the
        /// persisted form, and the list is rebuilt from it.
        /// </summary>
        private string                  maxCurrentLevelString;   // string again for serialization
        private List<double>            maxCurrentLevel;         // max current level (Ampere)
        private string                  inputsText;
        private int                     samplingRate;
        private string                  inputSensitivity;
        private int                     numberOfIIRFilters;
        private int                     numberOfFIRFilters;
        private int                     numberOfFIRFilterTaps;
        private int                     numberOfPartialFIRFilterTapsPerWriteBurst;
        private double                  maximalDelay;

        /// <summary>
        /// References in dBV, used when converting the RMS and peak voltage limits to decibels.
        /// </summary>
        private double                  rmsVoltagedBReference; // RMS voltages conversion reference in [dBV]
        private double                  peakVoltagedBReference; // peak voltages conversion reference in [dBV]

        private double                  inputClipLevel; // [VRMS]
        private string                  inputClipLevelString; // [VRMS]
        /// <summary>
        /// Stored in dBu, unlike InputClipLevel, which is in volts RMS.
        /// </summary>
        private double                  inputClipLevelDante;     // FS in [dBu]

        private string                  defaultOutputNamesString;
        private List<String>            defaultOutputNames;

        private string                  factoryPresetsPath;
        private string                  ucFirmwarePath;
        private string                  dspFirmwareNumBytesPath;
        private string                  dspFirmwareTxBufferPath;
        private VersionXml              latestFirmwareVersion;
	
        #region Properties
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DeviceType")]
        public string DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; OnPropertyChanged("DeviceType"); }
        }

        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DefaultDeviceID")]
        public int DefaultDeviceID
        {
            get { return defaultDeviceID; }
            set { defaultDeviceID = value; OnPropertyChanged("DefaultDeviceID"); }
        }

        [CategoryLocalized("Device")]
        [DisplayNameLocalized("ImageFileName")]
        public string ImageFileName
        {
            get { return imageFileName; }
            // ImagePath is derived from this field, so its change is raised here too, which keeps
            // bound image controls in step.
            set { imageFileName = value; OnPropertyChanged("ImageFileName");  OnPropertyChanged("ImagePath"); }
        }

        [Browsable(false), XmlIgnore]
        public string ImagePath
        {
            // The file name is resolved relative to the "images" folder under Setup.LandeBexFolder.
            // A null name yields null rather than letting Path.Combine throw.
            get { return imageFileName == null ? null : Path.Combine(Setup.LandeBexFolder, "images",imageFileName); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfOutputs")]
        public int NumberOfOutputs
        {
            get { return numberOfOutputs; }
            set { numberOfOutputs = value; OnPropertyChanged("NumberOfOutputs"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfPresets")]
        public int NumberOfPresets
        {
            get { return numberOfPresets; }
            set { numberOfPresets = value; OnPropertyChanged("NumberOfPresets"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("Dante")]
        public bool Dante
        {
            get { return dante; }
            set { dante = value; OnPropertyChanged("Dante"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("RMSVoltageMaxString")]
        public string RMSVoltageMaxString
        {
            get { return rmsVoltageMaxString; }
            set {
                // The change is announced before parsing, so listeners see the new string even if
                // parsing then throws or is skipped. A null value throws NullReferenceException at
                // the Split call.
                rmsVoltageMaxString = value; OnPropertyChanged("RMSVoltageMaxString");
                // Parsing runs only when the entry count equals numberOfOutputs, so
                // NumberOfOutputs must be set first. XmlSerializer assigns properties in element
                // order, and while numberOfOutputs is still 0 no split can match, since Split
                // always returns at least one element. On a count mismatch RMSVoltageMax keeps its
                // previous list.
                string[] tArray = rmsVoltageMaxString.Split(';');
                if (tArray.Length == numberOfOutputs)
                {
                    rmsVoltageMax = new List<double>();
                    foreach (string element in tArray)
                    {
                        // Invariant culture means a dot is always the decimal separator, whatever
                        // the user's locale. With 2 outputs, "1.5;2.5" gives [1.5, 2.5]. A bad
                        // entry throws FormatException after the field already points at the new
                        // list, so the list then holds only the entries parsed before it.
                        rmsVoltageMax.Add(Convert.ToDouble(element, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        [Browsable(false), XmlIgnore]
        public List<double> RMSVoltageMax
        {
            // This setter does not rewrite RMSVoltageMaxString. Because the list is XmlIgnore'd,
            // only the string reaches the XML file, so changes made through the list alone are not
            // saved.
            get { return rmsVoltageMax; }
            set { rmsVoltageMax = value; OnPropertyChanged("RMSVoltageMax"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("PeakVoltageMaxString")]
        public string PeakVoltageMaxString
        {
            get { return peakVoltageMaxString; }
            set
            {
                peakVoltageMaxString = value; OnPropertyChanged("PeakVoltageMaxString");
                string[] tArray = peakVoltageMaxString.Split(';');
                // Same rule as RMSVoltageMaxString: the list is only replaced when there is
                // exactly one entry per output.
                if (tArray.Length == numberOfOutputs)
                {
                    peakVoltageMax = new List<double>();
                    foreach (string element in tArray)
                    {
                        peakVoltageMax.Add(Convert.ToDouble(element, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        [Browsable(false), XmlIgnore]
        public List<double> PeakVoltageMax
        {
            get { return peakVoltageMax; }
            set { peakVoltageMax = value; OnPropertyChanged("PeakVoltageMax"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("MaxCurrentLevelString")]
        public string MaxCurrentLevelString
        {
            get { return maxCurrentLevelString; }
            set
            {
                maxCurrentLevelString = value; OnPropertyChanged("MaxCurrentLevelString");
                string[] tArray = maxCurrentLevelString.Split(';');
                // Same rule as the voltage strings: one entry per output, parsed with the
                // invariant culture, in Ampere.
                if (tArray.Length == numberOfOutputs)
                {
                    maxCurrentLevel = new List<double>();
                    foreach (string element in tArray)
                    {
                        maxCurrentLevel.Add(Convert.ToDouble(element,System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        [Browsable(false), XmlIgnore]
        public List<double> MaxCurrentLevel
        {
            get { return maxCurrentLevel; }
            set { maxCurrentLevel = value; OnPropertyChanged("MaxCurrentLevel"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("InputsText")]
        public string InputsText
        {
            get { return inputsText; }
            set { inputsText = value; OnPropertyChanged("InputsText"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("SamplingRate")]
        public int SamplingRate
        {
            get { return samplingRate; }
            set { samplingRate = value; OnPropertyChanged("SamplingRate"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("InputSensitivity")]
        public string InputSensitivity
        {
            get { return inputSensitivity; }
            set { inputSensitivity = value; OnPropertyChanged("InputSensitivity"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfIIRFilters")]
        public int NumberOfIIRFilters
        {
            get { return numberOfIIRFilters; }
            set { numberOfIIRFilters = value; OnPropertyChanged("NumberOfIIRFilters"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfFIRFilters")]
        public int NumberOfFIRFilters
        {
            get { return numberOfFIRFilters; }
            set { numberOfFIRFilters = value; OnPropertyChanged("NumberOfFIRFilters"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfFIRFilterTaps")]
        public int NumberOfFIRFilterTaps
        {
            get { return numberOfFIRFilterTaps; }
            set { numberOfFIRFilterTaps = value; OnPropertyChanged("NumberOfFIRFilterTaps"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("NumberOfPartialFIRFilterTapsPerWriteBurst")]
        public int NumberOfPartialFIRFilterTapsPerWriteBurst
        {
            get { return numberOfPartialFIRFilterTapsPerWriteBurst; }
            set { numberOfPartialFIRFilterTapsPerWriteBurst = value; OnPropertyChanged("NumberOfPartialFIRFilterTapsPerWriteBurst"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("MaximalDelay")]
        public double MaximalDelay
        {
            get { return maximalDelay; }
            set { maximalDelay = value; OnPropertyChanged("MaximalDelay"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("RmsVoltagedBReference")]
        public double RmsVoltagedBReference
        {
            get { return rmsVoltagedBReference; }
            set { rmsVoltagedBReference = value; OnPropertyChanged("RmsVoltagedBReference"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("PeakVoltagedBReference")]
        public double PeakVoltagedBReference
        {
            get { return peakVoltagedBReference; }
            set { peakVoltagedBReference = value; OnPropertyChanged("PeakVoltagedBReference"); }
        }

        [Browsable(false), XmlIgnore]
        public double InputClipLevel
        {
            // This value is not written to XML; after loading it comes only from
            // InputClipLevelString.
            get { return inputClipLevel; }
            set { inputClipLevel = value; OnPropertyChanged("InputClipLevel"); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("InputClipLevelsString")]
        public string InputClipLevelString
        {
            get { return inputClipLevelString; }
            set { inputClipLevelString = value; OnPropertyChanged("InputClipLevelString"); inputClipLevel = Convert.ToDouble(inputClipLevelString, System.Globalization.CultureInfo.InvariantCulture); }
        }

        [CategoryLocalized("SystemParameters")]
        [DisplayNameLocalized("InputClipLevelDante")]
        public double InputClipLevelDante
        {
            get { return inputClipLevelDante; }
            set { inputClipLevelDante = value; OnPropertyChanged("InputClipLevelDante"); }
        }

        [CategoryLocalized("Display")]
        [DisplayNameLocalized("DefaultOutputNamesString")]
        public string DefaultOutputNamesString
        {
            get { return defaultOutputNamesString; }
            set { 
                defaultOutputNamesString = value; OnPropertyChanged("DefaultOutputNamesString");
                string[] tArray = defaultOutputNamesString.Split(';');
                // Names are stored without trimming, and empty entries are kept. With 3 outputs,
                // "A;;C" gives ["A", "", "C"], while "A;B" leaves the previous list untouched.
                if (tArray.Length == numberOfOutputs)
                {
                    defaultOutputNames = new List<String>();
                    foreach (string element in tArray)
                    {
                        defaultOutputNames.Add(element);
                    }
                }
            }
        }

        [Browsable(false), XmlIgnore]
        public List<String> DefaultOutputNames
        {
            get { return defaultOutputNames; }
            set { defaultOutputNames = value; OnPropertyChanged("DefaultOutputNames"); }
        }

        [CategoryLocalized("Firmware")]
        [DisplayNameLocalized("FactoryPresetsPath")]
        public string FactoryPresetsPath
        {
            get { return factoryPresetsPath; }
            set { factoryPresetsPath = value; OnPropertyChanged("FactoryPresetsPath"); }
        }

        [CategoryLocalized("Firmware")]
        [DisplayNameLocalized("UcFirmwarePath")]
        public string UcFirmwarePath
        {
            get { return ucFirmwarePath; }
            set { ucFirmwarePath = value; OnPropertyChanged("UcFirmwarePath"); }
        }

        [CategoryLocalized("Firmware")]
        [DisplayNameLocalized("DSPFirmwareNumBytesPath")]
        public string DSPFirmwareNumBytesPath
        {
            get { return dspFirmwareNumBytesPath; }
            set { dspFirmwareNumBytesPath = value; OnPropertyChanged("DSPFirmwareNumBytesPath"); }
        }

        [CategoryLocalized("Firmware")]
        [DisplayNameLocalized("DSPFirmwareTxBufferPath")]
        public string DSPFirmwareTxBufferPath
        {
            get { return dspFirmwareTxBufferPath; }
            set { dspFirmwareTxBufferPath = value; OnPropertyChanged("DSPFirmwareTxBufferPath"); }
        }

        [CategoryLocalized("Firmware")]
        [DisplayNameLocalized("LatestFirmwareVersion")]
        public VersionXml LatestFirmwareVersion
        {
            get { return latestFirmwareVersion; }
            set { latestFirmwareVersion = value; OnPropertyChanged("LatestFirmwareVersion"); }
        }

        #endregion

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the derived types.
        /// Fields keep their defaults until the XML properties are applied.
        /// </summary>
        public DataSheet()
        {
              
        }

        /// <summary>
        /// The event is kept out of serialization, so subscribers such as views are never
        /// serialized with the sheet.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that detaches on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
