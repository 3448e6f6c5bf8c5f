using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CursorLang.Core.Models;

/// <summary>
/// What every placement mode holds: the popup's colours. Light text on a dark background by
/// default, so the popup reads on any window behind it.
/// </summary>
public abstract partial class PopupModeSettings : ObservableObject
{
    [ObservableProperty] private Color _background = Color.FromArgb(0xE0, 0x20, 0x20, 0x20);
    [ObservableProperty] private Color _foreground = Color.White;

    protected void CopyColoursFrom(PopupModeSettings other)
    {
        Background = other.Background;
        Foreground = other.Foreground;
    }
}

/// <summary>
/// A mode that places the popup beside an anchor, at a side and an offset in WPF units.
/// </summary>
public abstract partial class AnchoredModeSettings : PopupModeSettings
{
    [ObservableProperty] private AnchorSide _side = AnchorSide.BottomRight;
    [ObservableProperty] private double _offset = 8;

    public void CopyFrom(AnchoredModeSettings other)
    {
        CopyColoursFrom(other);
        Side = other.Side;
        Offset = other.Offset;
    }
}

public sealed class CursorModeSettings : AnchoredModeSettings;

public sealed class CaretModeSettings : AnchoredModeSettings;

/// <summary>
/// Places the popup on the work area, inset by a margin in WPF units.
/// </summary>
public sealed partial class FixedPointModeSettings : PopupModeSettings
{
    [ObservableProperty] private ScreenPosition _position = ScreenPosition.Bottom;
    [ObservableProperty] private double _margin = 16;

    public void CopyFrom(FixedPointModeSettings other)
    {
        CopyColoursFrom(other);
        Position = other.Position;
        Margin = other.Margin;
    }
}
