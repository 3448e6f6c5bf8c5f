using System.Runtime.InteropServices;

namespace CursorLang.Core.Interop;

internal static class PackageIdentityNative
{
    private const int AppModelErrorNoPackage = 15700;

    /// <summary>
    /// Whether the process runs with package identity. Read once: identity cannot change while the
    /// process runs.
    /// </summary>
    internal static bool IsPackaged { get; } = HasPackageIdentity();

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentPackageFullName", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref uint packageFullNameLength, char[]? packageFullName);

    private static bool HasPackageIdentity()
    {
        // Asking with no buffer is enough: a packaged process answers that the buffer is too small,
        // an unpackaged one that it has no package.
        uint length = 0;
        return GetCurrentPackageFullName(ref length, null) != AppModelErrorNoPackage;
    }
}
