using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class ForegroundPermissionNative
{
    private const uint AnyProcess = unchecked((uint)-1);

    [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
    private static extern bool AllowSetForegroundWindow(uint processId);

    /// <summary>
    /// The running copy's process id is not known here, so any process may take the foreground.
    /// </summary>
    internal static void GrantToAnyProcess() => AllowSetForegroundWindow(AnyProcess);
}
