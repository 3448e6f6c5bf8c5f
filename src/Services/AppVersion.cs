using System.Reflection;
using System.Runtime.InteropServices;
using CursorLang.Core.Interop;

namespace CursorLang.Core.Services;

/// <summary>
/// The version of the running application.
///
/// For a packaged build this is the version in the package manifest — the manifest is the
/// single place the version lives, so nothing needs patching at build time. An unpackaged
/// build has no manifest, and the assembly version is used instead.
/// </summary>
public static class AppVersion
{
    /// <summary>
    /// Detected once at type initialisation; later changes are never seen.
    /// </summary>
    public static Version Current { get; } = Detect();

    private static Version Detect()
    {
        // Package.Current throws without package identity, so it is only queried after identity is
        // confirmed.
        if (PackageIdentityNative.IsPackaged)
        {
            try
            {
                var packageVersion = Windows.ApplicationModel.Package.Current.Id.Version;
                return new Version(
                    packageVersion.Major,
                    packageVersion.Minor,
                    packageVersion.Build,
                    packageVersion.Revision);
            }
            catch (Exception exception) when (exception is COMException or InvalidOperationException)
            {
                // Identity was confirmed above, so this is not expected — fall through regardless.
            }
        }

        return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
    }
}
