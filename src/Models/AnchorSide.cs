namespace CursorLang.Core.Models;

/// <summary>
/// Where the popup stands against its anchor, the cursor or the caret.
/// </summary>
public enum AnchorSide
{
    TopLeft,
    TopRight,
    Left,
    Right,
    BottomLeft,
    BottomRight,
}
