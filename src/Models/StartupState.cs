namespace CursorLang.Core.Models;

/// <summary>
/// Launch at sign-in as the settings window shows it; the policy states and Unavailable cannot be
/// changed from there.
/// </summary>
public enum StartupState
{
    Enabled,
    EnabledByPolicy,
    Disabled,
    DisabledByUser,
    DisabledByPolicy,
    Unavailable,
}
