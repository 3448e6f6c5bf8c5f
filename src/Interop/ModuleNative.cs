using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class ModuleNative
{
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? moduleName);

    /// <summary>The program's own module, which window classes and hooks are registered under.</summary>
    internal static nint Current => GetModuleHandle(null);
}
