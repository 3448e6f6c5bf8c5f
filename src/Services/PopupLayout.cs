using CursorLang.Core.Interop;
using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

/// <summary>
/// Positioning of the layout popup, kept free of any Win32 call or WPF type so the placement rules
/// can be tested directly. All coordinates are physical pixels; the caller owns the conversion to
/// and from device-independent units.
/// </summary>
internal static class PopupLayout
{
    /// <summary>
    /// The top-left corner that puts a box of the given size against one side of the anchor.
    ///
    /// "Near" means the popup's nearest edge meets the anchor: above a top-left placement, below a
    /// bottom-right one, and so on for the sides — so the pair of placements differ by which corner
    /// lines up, not merely by which direction the popup opens.
    /// </summary>
    internal static PopupWindowNative.Point NearAnchor(
        PopupWindowNative.Rect anchor, AnchorSide side, int offset, int width, int height)
    {
        // Each candidate puts the popup's near edge offset pixels from the anchor: anchor Left
        // 100, offset 8, width 50 gives x 42.
        var left = anchor.Left - offset - width;
        var right = anchor.Right + offset;
        var top = anchor.Top - offset - height;
        var bottom = anchor.Bottom + offset;

        // Beside the anchor, also centred on it, so a taller popup still covers it.
        var middleY = anchor.Top + ((anchor.Bottom - anchor.Top) - height) / 2;

        var (x, y) = side switch
        {
            AnchorSide.TopLeft => (left, top),
            AnchorSide.TopRight => (right, top),
            AnchorSide.Left => (left, middleY),
            AnchorSide.Right => (right, middleY),
            AnchorSide.BottomLeft => (left, bottom),
            _ => (right, bottom),
        };

        return new PopupWindowNative.Point { X = x, Y = y };
    }

    /// <summary>
    /// The top-left corner that puts a box of the given size on a nine-point grid over the work
    /// area, inset from the edges by <paramref name="margin"/>.
    ///
    /// Positions are named for the shape rather than the mechanism, so a save / restore written in
    /// terms of these grows without touching this code.
    /// </summary>
    internal static PopupWindowNative.Point OnScreen(
        PopupWindowNative.Rect work, ScreenPosition position, int margin, int width, int height)
    {
        // A popup wider than the work area minus two margins makes right fall left of left; no
        // clamping is applied.
        var left = work.Left + margin;
        var right = work.Right - margin - width;
        var top = work.Top + margin;
        var bottom = work.Bottom - margin - height;

        // Work area 0..1920 and width 200 gives centreX 860.
        var centreX = work.Left + ((work.Right - work.Left) - width) / 2;
        var centreY = work.Top + ((work.Bottom - work.Top) - height) / 2;

        var (x, y) = position switch
        {
            ScreenPosition.TopLeft => (left, top),
            ScreenPosition.Top => (centreX, top),
            ScreenPosition.TopRight => (right, top),
            ScreenPosition.Left => (left, centreY),
            ScreenPosition.Right => (right, centreY),
            ScreenPosition.BottomLeft => (left, bottom),
            ScreenPosition.Bottom => (centreX, bottom),
            ScreenPosition.BottomRight => (right, bottom),
            _ => (centreX, centreY),
        };

        return new PopupWindowNative.Point { X = x, Y = y };
    }

    /// <summary>
    /// The smallest region covering exactly one point, for anchoring to a single position.
    /// </summary>
    internal static PopupWindowNative.Rect AsAnchor(PopupWindowNative.Point point) => new()
    {
        Left = point.X,
        Top = point.Y,
        Right = point.X,
        Bottom = point.Y,
    };

    /// <summary>
    /// A WPF length, which is expressed in device-independent units, carried onto the screen.
    /// </summary>
    /// <param name="scale">The monitor's scale factor; 1.0 at 96 dpi.</param>
    internal static int ToPixels(double wpfUnits, double scale) => (int)Math.Round(wpfUnits * scale);
}
