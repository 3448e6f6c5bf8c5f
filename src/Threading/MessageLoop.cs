using System.Runtime.InteropServices;

namespace CursorLang.Core.Threading;

/// <summary>
/// A plain Win32 message loop for a thread that owns timers or hooks but no window framework.
/// </summary>
public static class MessageLoop
{
    [DllImport("user32.dll", EntryPoint = "GetMessageW", CharSet = CharSet.Unicode)]
    private static extern int GetMessage(out Message lpMsg, nint hWnd, uint filterMin, uint filterMax);

    [DllImport("user32.dll", EntryPoint = "TranslateMessage")]
    private static extern bool TranslateMessage(ref Message lpMsg);

    [DllImport("user32.dll", EntryPoint = "DispatchMessageW", CharSet = CharSet.Unicode)]
    private static extern nint DispatchMessage(ref Message lpMsg);

    [DllImport("user32.dll", EntryPoint = "PostQuitMessage")]
    private static extern void PostQuitMessage(int exitCode);

    /// <summary>
    /// Pumps messages until <see cref="Quit"/> is called, returning the exit code it was given,
    /// or 1 when the loop fails.
    /// </summary>
    public static int Run()
    {
        while (true)
        {
            // GetMessage returns a three-way int, not a bool: nonzero for a message, 0 for WM_QUIT
            // and -1 for failure, so both stop cases are tested explicitly.
            var result = GetMessage(out var message, nint.Zero, 0u, 0u);
            if (result is 0 or -1)
            {
                // On WM_QUIT the wParam carries the code passed to PostQuitMessage, which is how
                // Quit's exit code reaches the caller.
                return result == 0 ? (int)message.wParam : 1;
            }

            TranslateMessage(ref message);
            DispatchMessage(ref message);
        }
    }

    /// <summary>
    /// Posts WM_QUIT to the calling thread's queue only, so this must be called on the thread
    /// running Run.
    /// </summary>
    public static void Quit(int exitCode = 0) => PostQuitMessage(exitCode);

    /// <summary>
    /// Field order and widths mirror the native MSG layout; reordering or resizing any field breaks
    /// the marshalling.
    /// </summary>
    private struct Message
    {
        public nint hwnd;
        public uint message;
        public nint wParam;
        public nint lParam;
        public uint time;
        public int x;
        public int y;
        public uint lPrivate;
    }
}
