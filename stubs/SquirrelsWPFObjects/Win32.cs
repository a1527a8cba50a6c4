// Stand-in for the maker's SquirrelsWPFObjects library (not available): user32 calls.
using System;
using System.Runtime.InteropServices;

namespace SquirrelsWPFObjects
{
    public static class Win32
    {
        const int GWL_EXSTYLE = -20;
        const int WS_EX_TRANSPARENT = 0x00000020;

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        /// <summary>Lets mouse input pass through the window to what lies below it.</summary>
        public static void SetWindowExTransparent(IntPtr hwnd)
        {
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TRANSPARENT);
        }
    }
}
