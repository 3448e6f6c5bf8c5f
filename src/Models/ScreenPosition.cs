namespace CursorLang.Core.Models;

/// <summary>
/// Where the popup stands on the work area of the monitor under the cursor.
/// </summary>
public enum ScreenPosition
{
    TopLeft,
    Top,
    TopRight,
    Centre,
    BottomLeft,
    Bottom,
    BottomRight,
}
