/*
 * These tests check TrayManager's tray icon and window hiding, reading its private trayIcon and
 * hiddenWindow fields by reflection. Xlib calls report whether a window is mapped, and Pump polls
 * Windows Forms messages until a window change shows up. One test checks the Open and Exit menu
 * and that Exit hides the icon and stops the player. The other shows a form, minimizes it to the
 * tray, and checks that it is unmapped and that Open maps it again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using GameObject = UnityEngine.GameObject;
using Player = UnityEngine.Player;

// These run under an X display whose window manager sets _NET_ACTIVE_WINDOW (openbox).
public class TrayTests
{
    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(string displayName);

    [DllImport("libX11.so.6")]
    private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, int[] attributes);

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    /// <summary>
    /// A null name makes Xlib use the DISPLAY environment variable; one connection serves every
    /// test.
    /// </summary>
    private static readonly IntPtr display = XOpenDisplay(null);

    [Fact]
    public void TrayIconHasOpenAndExitAndExitQuits()
    {
        GameObject host = new GameObject("Tray");
        TrayManager tray = host.AddComponent<TrayManager>();
        Player.Frame();
        // The field is read by its private name, so renaming it breaks these tests.
        NotifyIcon icon = Field<NotifyIcon>(tray, "trayIcon");
        Assert.True(icon.Visible);
        Assert.Equal("My Unity App", icon.Text);
        Assert.Equal(new[] { "Open", "Exit" }, icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
        // Item 1 is Exit.
        icon.ContextMenu.MenuItems[1].PerformClick();
        Assert.False(icon.Visible);
        // Exit must also end the player, so the next frame reports false.
        Assert.False(Player.Frame());
        UnityEngine.Object.Destroy(host);
    }

    [Fact]
    public void MinimizeToTrayHidesThePlayerWindowAndOpenShowsIt()
    {
        using (Form window = new Form { Text = "Player" })
        {
            window.Show();
            window.Activate();
            // The window manager marks the window active a little after Windows Forms does.
            Assert.True(Pump(() => Form.ActiveForm == window && IsViewable(GetActiveWindow())));
            // This handle, taken while the form is active, is the one MinimizeToTray must hide.
            IntPtr playerWindow = GetActiveWindow();
            GameObject host = new GameObject("Tray");
            TrayManager tray = host.AddComponent<TrayManager>();
            Player.Frame();
            // SendMessage calls the method by name, so it need not be public.
            host.SendMessage("MinimizeToTray");
            IntPtr hidden = Field<IntPtr>(tray, "hiddenWindow");
            Assert.Equal(playerWindow, hidden);
            Assert.True(Pump(() => !IsViewable(hidden)));
            // Item 0 is Open.
            Field<NotifyIcon>(tray, "trayIcon").ContextMenu.MenuItems[0].PerformClick();
            Assert.True(Pump(() => IsViewable(hidden)));
            UnityEngine.Application.Quit();
            Player.Frame();
            UnityEngine.Object.Destroy(host);
        }
    }

    private static T Field<T>(TrayManager tray, string name)
    {
        // GetField returns null for an unknown name, which fails here with a
        // NullReferenceException.
        return (T)typeof(TrayManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tray);
    }

    // map_state of XWindowAttributes, at byte 92 on 64-bit Linux: 2 is IsViewable.
    private static bool IsViewable(IntPtr window)
    {
        int[] attributes = new int[34];
        // A zero status means the call failed, so no attributes are read; index 23 of the int
        // array covers bytes 92 to 95.
        return XGetWindowAttributes(display, window, attributes) != 0 && attributes[23] == 2;
    }

    // Pumps Windows Forms' messages until the condition holds, for ten seconds at most.
    private static bool Pump(Func<bool> condition)
    {
        // Checks every 20 ms until 10 seconds have passed.
        for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 10; System.Threading.Thread.Sleep(20))
        {
            // Lets Windows Forms handle queued messages, so activation and visibility changes can
            // be seen.
            Application.DoEvents();
            if (condition()) return true;
        }
        return false;
    }
}
