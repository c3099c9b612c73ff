using System;
using System.Collections.Generic;
using System.Windows.Data;
using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.UserControls;


namespace LandeBex.Converters
{
    /// <summary>
    /// Builds one BeamControl per beam of the current preset for a BeamDevice. Any other device, or
    /// null, gives null.
    /// </summary>
    public class BeamsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Device device = values[0] as Device;
            if (device == null)
            {
                return null;
            }
            if (!(device is BeamDevice))
            {
                return null;
            }
            BeamDevice multiDevice = device as BeamDevice;

            // values[1] is not read. A non-MainViewModel third value passes null to each
            // BeamControl.
            MainViewModel mainVM = values[2] as MainViewModel;

            List<BeamControl> list = new List<BeamControl>();
            foreach (Beam beam in multiDevice.CurrentPreset.BeamParameters.Beams)
            {                
                list.Add(new BeamControl(beam, mainVM));
            }           
            return list;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
