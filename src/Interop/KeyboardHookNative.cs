using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class KeyboardHookNative
{
    internal const int VirtualKeyCapital = 0x14;
    internal const int FlagInjected = 0x10;
    internal const int FlagUp = 0x80;
    private const int LowLevelKeyboardHook = 13;

    internal delegate nint HookProc(int code, nint message, nint data);

    /// <summary>Laid out as the native KBDLLHOOKSTRUCT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KeyInfo
    {
        public int VirtualKey;
        public int ScanCode;
        public int Flags;
        public uint Time;
        public nuint ExtraInfo;
    }

    [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW", SetLastError = true)]
    private static extern nint SetWindowsHookEx(int hookType, HookProc procedure, nint module, uint threadId);

    [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
    internal static extern bool UnhookWindowsHookEx(nint hook);

    [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
    internal static extern nint CallNextHookEx(nint hook, int code, nint message, nint data);

    /// <summary>
    /// A low-level hook is called on the thread that installs it, inside that thread's message
    /// loop, so the caller must pump messages.
    /// </summary>
    internal static nint Install(HookProc procedure)
        => SetWindowsHookEx(LowLevelKeyboardHook, procedure, ModuleNative.Current, 0);
}
