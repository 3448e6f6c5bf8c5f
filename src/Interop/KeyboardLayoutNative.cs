using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class KeyboardLayoutNative
{
    private const uint WmInputLangChangeRequest = 0x0050;
    private const nint HklNext = 1;

    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    internal static extern nint GetForegroundWindow();

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessId(nint hWnd, out uint processId);

    [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
    private static extern nint GetKeyboardLayout(uint threadId);

    [DllImport("user32.dll", EntryPoint = "PostMessageW")]
    private static extern bool PostMessage(nint hWnd, uint message, nint wParam, nint lParam);

    /// <summary>
    /// The language id of the foreground window's layout. Each thread has its own layout, so it is
    /// read from the thread that owns the foreground window rather than from this one.
    /// </summary>
    internal static int GetActiveLocaleId()
    {
        var thread = GetWindowThreadProcessId(GetForegroundWindow(), out _);
        return (int)(GetKeyboardLayout(thread) & 0xFFFF);
    }

    /// <summary>
    /// Asks the foreground window to move to the next installed layout, as the system's own switch
    /// keys do.
    /// </summary>
    internal static void RequestNextLayout()
        => PostMessage(GetForegroundWindow(), WmInputLangChangeRequest, 0, HklNext);
}
