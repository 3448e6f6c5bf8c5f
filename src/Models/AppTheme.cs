namespace CursorLang.Core.Models;

/// <summary>
/// The settings window's colours; System leaves those of Windows in place.
/// </summary>
public enum AppTheme
{
    System,
    Light,
    Dark,
}
