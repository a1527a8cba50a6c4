// Stand-in for the maker's SquirrelsWPFObjects library (not available): the change-notifying
// base of bound objects.
using System.ComponentModel;

namespace SquirrelsWPFObjects
{
    public class SquirrelsBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
