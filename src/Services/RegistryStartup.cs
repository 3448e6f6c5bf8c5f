/*
 * Turns the agent's start-with-Windows entry on or off for the current user by writing a value
 * under the Run key, and reports its state. The state also checks the StartupApproved entry, so an
 * existing Run value can still report DisabledByUser. Registry access errors become Unavailable
 * instead of exceptions.
 */
using Microsoft.Win32;

namespace CursorLang.Core.Services;

internal sealed class RegistryStartup
{
    private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ApprovedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
    private const string ValueName = "CursorLang";
    private readonly RegistryKey _root;
    private readonly string? _command;

    internal RegistryStartup()
        : this(Registry.CurrentUser, GetCommand())
    {
    }

    internal RegistryStartup(RegistryKey root, string? command)
    {
        _root = root;
        _command = command;
    }

    internal Models.StartupState GetState()
    {
        // A null command means the agent path is empty, so nothing is read or written.
        if (_command is null)
        {
            return Models.StartupState.Unavailable;
        }
        try
        {
            using var key = _root.OpenSubKey(RunPath);
            if (key?.GetValue(ValueName) is null)
            {
                return Models.StartupState.Disabled;
            }
            return IsApprovedByUser()
                ? Models.StartupState.Enabled
                : Models.StartupState.DisabledByUser;
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return Models.StartupState.Unavailable;
        }
    }

    internal Models.StartupState SetEnabled(bool enabled)
    {
        if (_command is null)
        {
            return Models.StartupState.Unavailable;
        }
        try
        {
            using (var key = _root.CreateSubKey(RunPath))
            {
                if (enabled)
                {
                    key.SetValue(ValueName, _command, RegistryValueKind.String);
                }
                else
                {
                    // Deleting a value that is already missing does not throw, so disabling twice
                    // gives the same result.
                    key.DeleteValue(ValueName, throwOnMissingValue: false);
                }
            }
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return Models.StartupState.Unavailable;
        }
        // Re-reads after writing so the result includes the approval entry: enabling an item the
        // user switched off returns DisabledByUser.
        return GetState();
    }

    private bool IsApprovedByUser()
    {
        using var key = _root.OpenSubKey(ApprovedPath);
        // A missing, non-binary or empty entry counts as approved; a first byte with its lowest
        // bit set means the user turned the item off.
        return key?.GetValue(ValueName) is not byte[] value || value.Length == 0 || (value[0] & 1) == 0;
    }

    internal static string? GetCommand()
    {
        var executable = AgentExecutable.AgentPath;
        // Quotes the path so spaces in it survive, then appends the startup argument.
        return string.IsNullOrEmpty(executable) ? null : $"\"{executable}\" {StartupLaunch.Argument}";
    }
}
