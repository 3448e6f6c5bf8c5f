namespace CursorLang.Core.Models;

/// <summary>
/// Where the popup stands on the work area of the monitor under the cursor.
/// </summary>
public enum ScreenPosition
{
    TopLeft,
    Top,
    TopRight,
    Left,
    Centre,
    Right,
    BottomLeft,
    Bottom,
    BottomRight,
}
