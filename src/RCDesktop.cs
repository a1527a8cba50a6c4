/*
 * Holds a desktop's name, index and rectangle as settable properties.
 */
using System.Windows;

namespace AirParrot2
{
    public class RCDesktop
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public Rect DesktopRect { get; set; }
    }
}
