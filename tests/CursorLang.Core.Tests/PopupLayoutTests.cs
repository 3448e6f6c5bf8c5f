/*
 * Checks PopupLayout's pure arithmetic: placing a popup beside a caret rectangle, placing it on a
 * work area inside a margin, and scaling to whole pixels.
 */
using CursorLang.Core.Interop;
using CursorLang.Core.Models;
using CursorLang.Core.Services;

namespace CursorLang.Core.Tests;

public sealed class PopupLayoutTests
{
    private static readonly PopupWindowNative.Rect Caret = new() { Left = 100, Top = 200, Right = 110, Bottom = 220 };
    private static readonly PopupWindowNative.Rect WorkArea = new() { Left = 0, Top = 0, Right = 1920, Bottom = 1080 };

    /// <summary>
    /// With the caret at 100..110 by 200..220, an offset of 8 and a 50×30 popup: TopLeft gives
    /// 100-8-50=42 and 200-8-30=162. Right gives 110+8=118 and centres on 210, so 210-15=195.
    /// BottomRight gives 118 and 220+8=228.
    /// </summary>
    [Theory]
    [InlineData(AnchorSide.TopLeft, 42, 162)]
    [InlineData(AnchorSide.Right, 118, 195)]
    [InlineData(AnchorSide.BottomRight, 118, 228)]
    public void NearAnchorPutsTheNearEdgeOffsetFromTheAnchor(AnchorSide side, int x, int y)
    {
        var point = PopupLayout.NearAnchor(Caret, side, offset: 8, width: 50, height: 30);

        Assert.Equal((x, y), (point.X, point.Y));
    }

    /// <summary>
    /// On the 1920×1080 area with a margin of 16 and a 200×40 popup: BottomRight gives
    /// 1920-16-200=1704 and 1080-16-40=1024. Centre gives (1920-200)/2=860 and (1080-40)/2=520.
    /// </summary>
    [Theory]
    [InlineData(ScreenPosition.TopLeft, 16, 16)]
    [InlineData(ScreenPosition.BottomRight, 1704, 1024)]
    [InlineData(ScreenPosition.Centre, 860, 520)]
    [InlineData(ScreenPosition.Left, 16, 520)]
    [InlineData(ScreenPosition.Right, 1704, 520)]
    public void OnScreenPlacesOnTheWorkAreaInsideTheMargin(ScreenPosition position, int x, int y)
    {
        var point = PopupLayout.OnScreen(WorkArea, position, margin: 16, width: 200, height: 40);

        Assert.Equal((x, y), (point.X, point.Y));
    }

    [Fact]
    public void ToPixelsScalesAndRoundsToTheNearestPixel()
    {
        // 5 × 1.5 = 7.5 rounds up to 8, while 5.2 rounds down to 5.
        Assert.Equal(8, PopupLayout.ToPixels(5, 1.5));
        Assert.Equal(5, PopupLayout.ToPixels(5.2, 1.0));
    }
}
