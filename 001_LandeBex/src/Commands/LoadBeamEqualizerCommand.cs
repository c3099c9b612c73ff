using LandeBex.Models;
using LandeBex.ViewModels;
using MaterialDesignThemes.Wpf.Enums;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace LandeBex.Commands
{
    /// <summary>
    /// Loads a beam equalizer from a .beq XML file into the current beam equalizer, showing
    /// progress while it runs.
    /// </summary>
    public class LoadBeamEqualizerCommand : ICommand
    {
        #region Variables and Properties

        private BeamEqualizer currentBeamEqualizer;
        private BeamEqualizerViewModel beamEqualizerViewModel;
        private Device device;

        #endregion Variables and Properties

        #region Constructor

        public LoadBeamEqualizerCommand(BeamEqualizer currentBeamEqualizer, BeamEqualizerViewModel beamEqualizerViewModel)
        {
            this.currentBeamEqualizer = currentBeamEqualizer;
            this.beamEqualizerViewModel = beamEqualizerViewModel;
        }

        #endregion Constructor

        #region Methods

        public bool CanExecute(object parameter)
        {
            return currentBeamEqualizer != null && !beamEqualizerViewModel.MainViewModel.CurrentDevice.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The file is chosen before the device is marked busy, so cancelling leaves the device
        /// untouched.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                OpenFileDialog openFileDialog =
                        new OpenFileDialog()
                        {
                            DefaultExt = ".beq",
                            Filter = "Beam Equalizer (.beq)|*.beq"
                        };

                string filename;

                switch (openFileDialog.ShowDialog())
                {
                    case true:
                        filename = openFileDialog.FileName;

                        break;

                    default:

                        return;
                }

                if (parameter == null)
                {
                    device = beamEqualizerViewModel.MainViewModel.CurrentDevice;
                }
                else
                {
                    device = parameter as Device;
                }

                device.IsBusy = true;

                device.createAndShowProgressView(8);

                await Task.Run(() =>
                    {
                        Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                        device.sendMessage(msg);

                        device.Progress = 0;

                        // An equalizer that already has filters is reset first, so the loaded
                        // filters replace the old ones instead of being added to them.
                        if (currentBeamEqualizer.FIRFilters.Count != 0 || currentBeamEqualizer.IIRFilters.Count != 0)
                            beamEqualizerViewModel.BeamEqualizer.Reset(false);

                        device.Progress = 20;
                        BeamEqualizer equalizer = null;
                        using (XmlReader xmlReader = XmlReader.Create(filename))
                        {
                            xmlReader.Read();
                            // The first node must be a "Version" processing instruction with the
                            // value "1.1"; anything else aborts the load.
                            if (xmlReader.NodeType == XmlNodeType.ProcessingInstruction && xmlReader.Name == "Version")
                            {
                                if (xmlReader.Value != "1.1")
                                {
                                    throw new Exception(Properties.Resources.FileVersionDoesNotMatch);
                                }
                            }
                            else
                                throw new Exception();

                            // Sending to the device is switched off while the document is read, so
                            // building the filters does not send a message for each value. The
                            // catch block switches it back on if reading throws.
                            device.SendMessagesActivated = false;

                            equalizer = BeamEqualizer.readFromDocument(beamEqualizerViewModel.BeamEqualizer.Parent, xmlReader);

                            device.SendMessagesActivated = true;
                        }

                        device.Progress = 30;

                        beamEqualizerViewModel.BeamEqualizer.Load(equalizer);
                    device.Progress = 80;
                    
                });

                // The filter lists are refreshed after the background work, back on the calling
                // thread.
                beamEqualizerViewModel.updateIIRBeamFiltersList();
                beamEqualizerViewModel.updateFIRBeamFiltersList();

                device.Progress = 100;

                beamEqualizerViewModel.OnPropertyChanged("IIRBypassed");
                beamEqualizerViewModel.OnPropertyChanged("FIRBypassed");

                beamEqualizerViewModel.BeamEqualizer.IsFIRPlotInconsistent = false;

                Message msg2 = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                device.sendMessage(msg2);
                device.RefreshModificationDateActivated = true;
                beamEqualizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.LoadingSuccessful);
            }
            catch (Exception e)
            {
                // A version mismatch shows the localized text; any other error shows its own
                // message.
                if (e.Message == Properties.Resources.FileVersionDoesNotMatch)
                    beamEqualizerViewModel.MainViewModel.snackbarMessage(Properties.Resources.FileVersionDoesNotMatch, SeverityEnum.Error);
                else
                    beamEqualizerViewModel.MainViewModel.snackbarMessage(e.Message, SeverityEnum.Error);

                device.SendMessagesActivated = true;
                Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                device.sendMessage(msg);
            }
            finally
            {
                device?.closeProgressView();
                if (device != null)
                    device.IsBusy = false;
            }
        }

        #endregion Methods
    }
}
