/*
 * Wraps the user32 and shcore calls that LayoutPopupService needs to place its popup in physical
 * pixels. These give the cursor position, the monitor nearest it, that monitor's work area and
 * scale, the foreground caret in screen coordinates, and the window's own size. They also move the
 * window while keeping it topmost and not active. The caller measures, picks an anchor or work
 * area, computes a point and then calls MoveTo.
 */
using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class PopupWindowNative
{
    /// <summary>
    /// MONITOR_DEFAULTTONEAREST: a point outside every monitor still gets the closest one.
    /// </summary>
    private const uint MonitorDefaultToNearest = 2;
    /// <summary>
    /// MDT_EFFECTIVE_DPI: the DPI that results from the user's scale setting.
    /// </summary>
    private const int EffectiveDpi = 0;
    private const int ExtendedStyle = -20;
    /// <summary>
    /// WS_EX_NOACTIVATE, added to the window's extended style by PreventActivation.
    /// </summary>
    private const nint NoActivate = 0x08000000;
    /// <summary>
    /// HWND_TOPMOST as the insert-after window keeps the popup above non-topmost windows at each
    /// move.
    /// </summary>
    private const nint TopMost = -1;
    /// <summary>
    /// SWP_NOSIZE with SWP_NOACTIVATE: the window moves without resizing or taking activation,
    /// which is why MoveTo passes zero width and height.
    /// </summary>
    private const uint NoSizeNoActivate = 0x0001 | 0x0010;

    [StructLayout(LayoutKind.Sequential)]
    private struct MonitorInfo
    {
        public uint Size;
        /// <summary>
        /// Monitor is the whole screen, while Work leaves out the taskbar and is what fixed-point
        /// placement uses.
        /// </summary>
        public Rect Monitor;
        public Rect Work;
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct GuiThreadInfo
    {
        public uint Size;
        public uint Flags;
        public nint Active;
        public nint Focus;
        public nint Capture;
        public nint MenuOwner;
        public nint MoveSize;
        /// <summary>
        /// The window that owns the caret, or zero when the thread shows none.
        /// </summary>
        public nint Caret;
        public Rect CaretRect;
    }

    [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
    private static extern bool GetCursorPos(out Point point);

    [DllImport("user32.dll", EntryPoint = "GetGUIThreadInfo")]
    private static extern bool GetGUIThreadInfo(uint threadId, ref GuiThreadInfo info);

    [DllImport("user32.dll", EntryPoint = "MapWindowPoints")]
    private static extern int MapWindowPoints(nint from, nint to, ref Rect points, uint count);

    [DllImport("user32.dll", EntryPoint = "MonitorFromPoint")]
    private static extern nint MonitorFromPoint(Point point, uint flags);

    [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW")]
    private static extern bool GetMonitorInfo(nint monitor, ref MonitorInfo info);

    [DllImport("shcore.dll", EntryPoint = "GetDpiForMonitor")]
    private static extern int GetDpiForMonitor(nint monitor, int dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    private static extern bool GetWindowRect(nint window, out Rect rect);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint window, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr(nint window, int index, nint value);

    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags);

    internal static Point GetCursorPosition()
    {
        GetCursorPos(out var point);
        return point;
    }

    /// <summary>
    /// The caret of the foreground thread (thread 0 asks for it) in screen coordinates; false when
    /// that thread shows no caret.
    /// </summary>
    internal static bool TryGetCaret(out Rect caret)
    {
        // The size must be filled in before the call, as the native API requires.
        var info = new GuiThreadInfo { Size = (uint)Marshal.SizeOf<GuiThreadInfo>() };
        caret = default;
        // On false the caret stays default, so callers must check the result before using it.
        if (!GetGUIThreadInfo(0, ref info) || info.Caret == 0)
        {
            return false;
        }
        // Mapped below as two points, the top-left and bottom-right corners, into screen
        // coordinates, where window zero stands for the screen.
        caret = info.CaretRect;
        // The caret's rectangle is in its window's client coordinates.
        MapWindowPoints(info.Caret, 0, ref caret, 2);
        return true;
    }

    internal static nint GetMonitor(Point point) => MonitorFromPoint(point, MonitorDefaultToNearest);

    internal static Rect GetWorkArea(nint monitor)
    {
        // Size must be set first, as for the thread info above.
        var info = new MonitorInfo { Size = (uint)Marshal.SizeOf<MonitorInfo>() };
        GetMonitorInfo(monitor, ref info);
        return info.Work;
    }

    /// <summary>The monitor's scale factor, its DPI over 96; 1.0 when the DPI cannot be read.</summary>
    internal static double GetScale(nint monitor)
        => GetDpiForMonitor(monitor, EffectiveDpi, out var dpi, out _) == 0 ? dpi / 96.0 : 1.0;

    /// <summary>
    /// Measured from the window's screen rectangle in physical pixels. For example, Left 100 and
    /// Right 250 give a width of 150.
    /// </summary>
    internal static (int Width, int Height) GetSize(nint window)
    {
        GetWindowRect(window, out var rect);
        return (rect.Right - rect.Left, rect.Bottom - rect.Top);
    }

    /// <summary>Clicking a window with this style does not activate it either.</summary>
    internal static void PreventActivation(nint window)
        => SetWindowLongPtr(window, ExtendedStyle, GetWindowLongPtr(window, ExtendedStyle) | NoActivate);

    /// <summary>
    /// The zero size is ignored because of the no-size flag.
    /// </summary>
    internal static void MoveTo(nint window, Point point)
        => SetWindowPos(window, TopMost, point.X, point.Y, 0, 0, NoSizeNoActivate);

    /// <summary>Laid out as the native POINT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Point
    {
        public int X;
        public int Y;
    }

    /// <summary>Laid out as the native RECT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Rect
    {
        /// <summary>
        /// Right and Bottom are exclusive edges, so Right minus Left is the width.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
