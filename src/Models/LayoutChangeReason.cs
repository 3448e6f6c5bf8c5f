namespace CursorLang.Core.Models;

public enum LayoutChangeReason
{
    /// <summary>The user switched the layout in the same window.</summary>
    UserSwitched,

    /// <summary>The layout changed because another window, with its own layout, came forward.</summary>
    WindowSwitched,
}
