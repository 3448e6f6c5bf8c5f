/*
 * Declares the user32 calls and the WNDCLASSEXW layout used to register a window class, create and
 * destroy a window of it, and pass unhandled messages to default processing.
 */
using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class AgentWindowNative
{
    /// <summary>
    /// Native code keeps no reference to the delegate it is given, so the holder must keep it alive
    /// while the class stays registered.
    /// </summary>
    internal delegate nint WindowProc(nint window, uint message, nint wParam, nint lParam);

    /// <summary>Laid out as the native WNDCLASSEXW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WindowClass
    {
        /// <summary>
        /// Must hold the structure's size before registering, which AgentWindow takes from
        /// Marshal.SizeOf.
        /// </summary>
        public uint Size;
        public uint Style;
        /// <summary>
        /// Marshalled as a function pointer to the delegate.
        /// </summary>
        public WindowProc Procedure;
        public int ClassExtra;
        public int WindowExtra;
        public nint Instance;
        public nint Icon;
        public nint Cursor;
        public nint Background;
        public string? MenuName;
        public string ClassName;
        public nint SmallIcon;
    }

    /// <summary>
    /// Returns the class atom, or zero on failure. SetLastError lets Marshal.GetLastWin32Error read
    /// the cause.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "RegisterClassExW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern ushort RegisterClassEx(ref WindowClass windowClass);

    [DllImport("user32.dll", EntryPoint = "UnregisterClassW", CharSet = CharSet.Unicode)]
    internal static extern bool UnregisterClass(string className, nint instance);

    [DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern nint CreateWindowEx(
        uint extendedStyle, string className, string windowName, uint style, int x, int y, int width,
        int height, nint parent, nint menu, nint instance, nint parameter);

    [DllImport("user32.dll", EntryPoint = "DestroyWindow")]
    internal static extern bool DestroyWindow(nint window);

    [DllImport("user32.dll", EntryPoint = "DefWindowProcW")]
    internal static extern nint DefWindowProc(nint window, uint message, nint wParam, nint lParam);
}
