/* Stand-in for Windows' user32.dll on Linux: the two calls that TrayManager makes, over Xlib.
 * A window handle is an X window id. Built as libuser32.so, where Mono's
 * DllImport("user32.dll") finds it. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <stdint.h>

#define SW_HIDE 0
#define SW_SHOW 5

static Display *display;

/* A stale handle gives an X error, which is ignored as user32 ignores a bad handle. */
static int ignore_error(Display *d, XErrorEvent *error)
{
    return 0;
}

static Display *open_display(void)
{
    if (!display) {
        display = XOpenDisplay(NULL);
        XSetErrorHandler(ignore_error);
    }
    return display;
}

/* The window that the window manager marks active: the root window's _NET_ACTIVE_WINDOW. */
intptr_t GetActiveWindow(void)
{
    Display *d = open_display();
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *data = NULL;
    intptr_t window = 0;

    if (!d)
        return 0;
    if (XGetWindowProperty(d, DefaultRootWindow(d), XInternAtom(d, "_NET_ACTIVE_WINDOW", False), 0, 1, False,
                           XA_WINDOW, &type, &format, &count, &after, &data) == Success && data) {
        if (count == 1)
            window = (intptr_t)*(Window *)data;
        XFree(data);
    }
    return window;
}

/* SW_HIDE unmaps the window and SW_SHOW maps and raises it. A zero handle does nothing. */
int ShowWindow(intptr_t hWnd, int nCmdShow)
{
    Display *d = open_display();

    if (!d || !hWnd)
        return 0;
    if (nCmdShow == SW_HIDE)
        XUnmapWindow(d, (Window)hWnd);
    else if (nCmdShow == SW_SHOW)
        XMapRaised(d, (Window)hWnd);
    XSync(d, False);
    return 1;
}
