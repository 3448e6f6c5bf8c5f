/*
 * Reports and changes whether the app starts with Windows. Unpackaged installs go through the
 * registry Run entry, while packaged ones use the startup task with the id below, whose states are
 * mapped onto StartupState. Listed errors from either path come back as Unavailable.
 */
using Windows.ApplicationModel;
using CursorLang.Core.Interop;
using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

public sealed class StartupService : IStartupService
{
    /// <summary>
    /// StartupTask.GetAsync looks the task up by this id, so it must match the startup task
    /// declared in the package manifest.
    /// </summary>
    private const string TaskId = "CursorLangStartup";
    private readonly RegistryStartup _registry = new();

    public async Task<StartupState> GetStateAsync()
    {
        if (!PackageIdentityNative.IsPackaged)
        {
            return _registry.GetState();
        }
        try
        {
            var task = await StartupTask.GetAsync(TaskId);
            return Translate(task.State);
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or ArgumentException or InvalidOperationException)
        {
            return StartupState.Unavailable;
        }
    }

    public async Task<StartupState> SetEnabledAsync(bool enabled)
    {
        if (!PackageIdentityNative.IsPackaged)
        {
            return _registry.SetEnabled(enabled);
        }
        try
        {
            var task = await StartupTask.GetAsync(TaskId);
            if (!enabled)
            {
                // Disabling takes effect at once, so the state is read straight after.
                task.Disable();
                return Translate(task.State);
            }
            // Enabling can be refused, so the returned state, such as DisabledByUser or
            // DisabledByPolicy, is passed on instead of assuming Enabled.
            var state = await task.RequestEnableAsync();
            return Translate(state);
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or ArgumentException or InvalidOperationException)
        {
            return StartupState.Unavailable;
        }
    }

    internal static StartupState Translate(StartupTaskState state)
    {
        // Any state without a counterpart here maps to Unavailable.
        return state switch
        {
            StartupTaskState.Enabled => StartupState.Enabled,
            StartupTaskState.EnabledByPolicy => StartupState.EnabledByPolicy,
            StartupTaskState.Disabled => StartupState.Disabled,
            StartupTaskState.DisabledByUser => StartupState.DisabledByUser,
            StartupTaskState.DisabledByPolicy => StartupState.DisabledByPolicy,
            _ => StartupState.Unavailable
        };
    }
}
