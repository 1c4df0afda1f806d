/*
 * Shows a Windows notification-area icon from startup and hides or reshows the game window through
 * Win32 calls. MinimizeToTray stores the active window's handle and hides it, and ShowWindow
 * reshows that stored handle, or the active window if none was stored. Double-clicking the icon or
 * choosing Open reshows the window, and Exit hides the icon and quits.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

public class TrayManager : MonoBehaviour
{
    private NotifyIcon trayIcon;
    private IntPtr hiddenWindow;

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    void Start()
    {
        trayIcon = new NotifyIcon
        {
            Text = "My Unity App",
            Icon = SystemIcons.Application,
            Visible = true
        };

        trayIcon.DoubleClick += (sender, args) => ShowWindow();
        var contextMenu = new System.Windows.Forms.ContextMenu();
        contextMenu.MenuItems.Add("Open", (s, e) => ShowWindow());
        contextMenu.MenuItems.Add("Exit", (s, e) => { 
            trayIcon.Visible = false; 
            UnityEngine.Application.Quit(); 
        });

        trayIcon.ContextMenu = contextMenu;
    }

    void OnApplicationQuit()
    {
        trayIcon.Visible = false;
    }

    // Disposing the icon removes it and its hidden window, also when the component is destroyed
    // without the application quitting.
    void OnDestroy()
    {
        trayIcon.Dispose();
    }

    public void MinimizeToTray()
    {
        // The handle is kept because, once hidden, the window may no longer be the active one that
        // GetActiveWindow returns.
        hiddenWindow = GetActiveWindow();
        ShowWindow(hiddenWindow, SW_HIDE);
    }

    public void ShowWindow()
    {
        IntPtr hWnd = hiddenWindow != IntPtr.Zero ? hiddenWindow : GetActiveWindow();
        // Resolves to the two-argument Win32 overload, not a recursive call to this method.
        ShowWindow(hWnd, SW_SHOW);
    }
}
