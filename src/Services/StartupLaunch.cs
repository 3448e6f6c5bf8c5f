/*
 * Decides whether the process was started automatically at sign-in: either the command line
 * carries the argument the registry entry adds, or a packaged app was activated by its startup
 * task.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using CursorLang.Core.Interop;

namespace CursorLang.Core.Services;

internal static class StartupLaunch
{
    internal const string Argument = "--startup";

    internal static bool IsAutomatic(IReadOnlyList<string> arguments)
    {
        return HasArgument(arguments) || IsStartupActivation();
    }

    internal static bool HasArgument(IReadOnlyList<string> arguments)
    {
        // Matching ignores case, so "--Startup" also counts.
        return arguments.Any(argument => string.Equals(argument, Argument, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsStartupActivation()
    {
        // Activation arguments need package identity, so unpackaged runs rely on the argument
        // alone.
        if (!PackageIdentityNative.IsPackaged)
        {
            return false;
        }
        try
        {
            var activation = AppInstance.GetActivatedEventArgs();
            return activation is not null && activation.Kind == ActivationKind.StartupTask;
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException or NotSupportedException)
        {
            // If the activation cannot be read, the launch is treated as a normal one.
            return false;
        }
    }
}
