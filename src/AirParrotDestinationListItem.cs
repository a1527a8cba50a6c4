namespace AirParrot2
{
    /// <summary>
    /// One receiver in the destinations list; its submenu sets the receiver's volume and
    /// underscan.
    /// </summary>
    public class AirParrotDestinationListItem : AirParrotListItemBase
    {
        private bool _IsConnected;

        public Squirrels.SQMDNSService Service { get; set; }

        /// <summary>
        /// Read from the service, whose level the engine keeps current.
        /// </summary>
        public float VolumeLevel
        {
            get
            {
                return Service.VolumeLevel;
            }
        }

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }
    }
}
