/*
 * Positions a window over a given rectangle and, once its native handle exists, passes that handle
 * to SetWindowExTransparent. Frame can be reassigned later to move and resize the window.
 */
using System;

namespace AirParrot2;
public partial class DisplayOverlayItem
{
    System.Windows.Rect _frame;
    public System.Windows.Rect Frame
    {
        get =>_frame;
        set{
            _frame = value;
            // The window is hidden while Width, Height, Left and Top change, then shown again.
            Opacity = 0;
            Width = Frame.Width;
            Height = Frame.Height;
            Left = Frame.X;
            Top = Frame.Y;
            Opacity = 1;
        }
    }

    public DisplayOverlayItem(System.Windows.Rect frame)
    {
        InitializeComponent();
        Frame = frame;
    }

    protected override void OnSourceInitialized(EventArgs e){
        base.OnSourceInitialized(e);
        var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        SquirrelsWPFObjects.Win32.SetWindowExTransparent(windowHandle);
    }

    private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        
    }
}
