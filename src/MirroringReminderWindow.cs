/*
 * Shows a reminder that mirroring is still active and counts down once per second, disconnecting
 * all devices when the count runs out unless the user chooses to continue. AirParrotNativeInstance
 * must be set before the window loads, or the window closes at once. The window's latest position
 * and size are kept in the static Bounds, which every instance shares.
 */
using AirParrotNative;
using System;
using System.Windows;
using System.Windows.Threading;

namespace AirParrot2;
public partial class MirroringReminderWindow
{
    private const int MAXCOUNTDOWNCOUNT = 60;
    DispatcherTimer CountdownTimer;
    int CountdownCount;

    public AirParrotNative.AirParrotNative AirParrotNativeInstance;
    public static System.Windows.Rect Bounds = new Rect();

    public MirroringReminderWindow()
    {
        InitializeComponent();
        SetupCountdownTimer();
    }

    private void MirroringReminderWindow_Closed(object sender, EventArgs e)
    {
        CountdownTimer.Stop();
        CountdownCount = 0;
    }

    private void MirroringReminderWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (AirParrotNativeInstance == null)
        {
            // Without a native instance nothing could be disconnected, so the window is dismissed
            // instead of counting down.
            Close();
            return;
        }

        CountdownTimer.Start();
    }

    private void MirroringReminderWindow_LocationChanged(object sender, EventArgs e)
    {
        Bounds = new Rect(Left, Top, Width, Height);
    }

    private void MirroringReminderWindow_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        Bounds = new Rect(Left, Top, Width, Height);
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        CountdownCount = 0;
        Close();
    }

    private void StopMirroringButton_Click(object sender, RoutedEventArgs e)
    {
        StopMirroring();
    }

    private void CountdownTimer_Tick(object sender, EventArgs e)
    {
        // CountdownCount starts at 0, so the ticks show 60 down to 1 seconds. The 61st tick, about
        // 61 seconds after Start, disconnects.
        if (CountdownCount == MAXCOUNTDOWNCOUNT)
        {
            StopMirroring();
            return;
        }

        var count = MAXCOUNTDOWNCOUNT - CountdownCount;
        string s = "AirParrot 2 is still mirroring";
        s += ".  Would you like to continue mirroring?  Mirroring will automatically disconnect in ";
        s += count.ToString() + " ";

        if (count > 1)
            s += "seconds.";
        else
            s += "second.";

        PromptText.Text = s;
        CountdownCount += 1;
    }

    void SetupCountdownTimer()
    {
        CountdownTimer = new DispatcherTimer();
        CountdownTimer.Interval = new TimeSpan(0, 0, 1);
        CountdownTimer.Tick += CountdownTimer_Tick;
    }

    /// <summary>
    /// Also clears the selected source's connected flag. Close then raises Closed, which stops the
    /// timer again.
    /// </summary>
    void StopMirroring()
    {
        CountdownTimer.Stop();
        CountdownCount = 0;
        AirParrotNativeInstance.DisconnectFromAllDevices();
        AirParrotSourceListItem.SelectedSource.IsConnected = false;
        Close();
    }
}
