using System;
using LandeBex.Attributes;

namespace LandeBex.Models
{
    /// <summary>
    /// Device data for a beam-steering array. It is serializable and shown in a property grid under
    /// the "Device" category. None of its setters check ranges, and each one only raises a change
    /// notification.
    /// </summary>
    [Serializable]
    public class BeamDataSheet : DataSheet
    {
        #region private variables
        private double speakerSpacing;
        private double speakerSensitivity;
        private double enclosureHeight;
        private double enclosureDepth;
        private double distanceFromBottomToFirstLoudspeaker;

        private int numberOfBeams;

        private string directivityPath;
        private int directivityDataCount;
        private int directivityAngleCount;
        #endregion

        #region public properties
        /// <summary>
        /// Distances in this sheet share one unit, which the sheet itself does not fix.
        /// </summary>
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("SpeakerSpacing")]
        public double SpeakerSpacing
        {
            get { return speakerSpacing; }
            set
            {
                speakerSpacing = value;
                OnPropertyChanged("SpeakerSpacing");
            }
        }
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("SpeakerSensitivity")]
        public double SpeakerSensitivity
        {
            get { return speakerSensitivity; }
            set
            {
                speakerSensitivity = value;
                OnPropertyChanged("SpeakerSensitivity");
            }
        }
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("EnclosureHeight")]
        public double EnclosureHeight
        {
            get { return enclosureHeight; }
            set
            {
                enclosureHeight = value;
                OnPropertyChanged("EnclosureHeight");
            }
        }
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("EnclosureDepth")]
        public double EnclosureDepth
        {
            get { return enclosureDepth; }
            set
            {
                enclosureDepth = value;
                OnPropertyChanged("EnclosureDepth");
            }
        }
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DistanceFromBottomToFirstLoudspeaker")]
        public double DistanceFromBottomToFirstLoudspeaker
        {
            get { return distanceFromBottomToFirstLoudspeaker; }
            set
            {
                distanceFromBottomToFirstLoudspeaker = value;
                OnPropertyChanged("DistanceFromBottomToFirstLoudspeaker");
            }
        }
        /// <summary>
        /// This count is stored as given. It is not checked against any list of beams.
        /// </summary>
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("NumberOfBeams")]
        public int NumberOfBeams
        {
            get { return numberOfBeams; }
            set
            {
                numberOfBeams = value;
                OnPropertyChanged("NumberOfBeams");
            }
        }
        /// <summary>
        /// The path is stored as given. It is not checked for existence when set.
        /// </summary>
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DirectivityPath")]
        public string DirectivityPath
        {
            get { return directivityPath; }
            set
            {
                directivityPath = value;
                OnPropertyChanged("DirectivityPath");
            }
        }
        /// <summary>
        /// The data count and the angle count are not checked against each other or against the
        /// contents of the directivity file.
        /// </summary>
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DirectivityDataCount")]
        public int DirectivityDataCount
        {
            get { return directivityDataCount; }
            set
            {
                directivityDataCount = value;
                OnPropertyChanged("DirectivityDataCount");
            }
        }
        [CategoryLocalized("Device")]
        [DisplayNameLocalized("DirectivityAngleCount")]
        public int DirectivityAngleCount
        {
            get { return directivityAngleCount; }
            set
            {
                directivityAngleCount = value;
                OnPropertyChanged("DirectivityAngleCount");
            }
        }
        #endregion
    }
}
