// Stand-in for the maker's Squirrels native library (not available): the objects that the
// mirroring engine hands to the program.
using System;
using System.Collections.Generic;

namespace Squirrels
{
    /// <summary>A running program with a window; a program with several windows has them as Children.</summary>
    public class APApplication
    {
        public string Name { get; set; }
        public string WindowName { get; set; }
        public int ProcessID { get; set; }
        public List<APApplication> Children { get; set; }
        public long Hwnd { get; set; }
        public long IconHandle { get; set; }

        public IntPtr HwndToIntPtr() => new IntPtr(Hwnd);

        /// <summary>Zero where there is no icon handle.</summary>
        public IntPtr IconToIntPtr() => new IntPtr(IconHandle);
    }

    /// <summary>A display as the engine sees it; the program only holds it.</summary>
    public class APDisplay
    {
    }

    /// <summary>A paired remote.</summary>
    public class APRemoteDevice
    {
        public string Name { get; set; }
        public string ConnectedDate { get; set; }
        public string ConnectedTime { get; set; }
        public string remoteId { get; set; }
    }

    /// <summary>A receiver found on the network.</summary>
    public class SQMDNSService
    {
        public string Name { get; set; }
        public bool HasPin { get; set; }
        public float VolumeLevel { get; set; }
    }
}
