using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using CursorLang.Core.Interop;
using CursorLang.Core.Models;
using CursorLang.Core.Services;
using CursorLang.Core.Threading;

namespace CursorLang;

/// <summary>
/// The layout popup: a small borderless topmost window that never takes focus, sized to its text
/// and placed through PopupLayout in physical pixels. It lives on the agent's main thread. The
/// settings are read at each show, so a reload in the agent applies to the next popup.
/// </summary>
internal sealed class LayoutPopupService : ILayoutPopupService, IDisposable
{
    private readonly AppSettings _settings;
    private readonly MessageTimer _hideTimer = new();
    private readonly TextBlock _text = new()
    {
        FontSize = 20,
        FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(12, 4, 12, 4),
    };
    private readonly Window _window;

    public LayoutPopupService(AppSettings settings)
    {
        _settings = settings;
        _window = new Window
        {
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            Focusable = false,
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = _text,
        };
        _window.SourceInitialized += (_, _) => PopupWindowNative.PreventActivation(Handle);
        _hideTimer.Tick += (_, _) => Hide();
    }

    private nint Handle => new WindowInteropHelper(_window).Handle;

    public void Show(KeyboardLayout layout)
    {
        Display(layout);
        // Starting again replaces a running timer, so a show during another starts the time anew.
        _hideTimer.Interval = _settings.Duration;
        _hideTimer.Start();
    }

    public void ShowUntilHidden(KeyboardLayout layout)
    {
        _hideTimer.Stop();
        Display(layout);
    }

    public void Hide()
    {
        _hideTimer.Stop();
        _window.Hide();
    }

    public void Dispose()
    {
        _hideTimer.Dispose();
        _window.Close();
    }

    private void Display(KeyboardLayout layout)
    {
        var mode = _settings.Current;
        _text.Text = layout.ShortName;
        _text.Foreground = ToBrush(mode.Foreground);
        _window.Background = ToBrush(mode.Background);
        _window.Show();
        // Laid out now, so the window has its size for the text before it is placed.
        _window.UpdateLayout();
        PopupWindowNative.MoveTo(Handle, Place(mode));
    }

    private PopupWindowNative.Point Place(PopupModeSettings mode)
    {
        var (width, height) = PopupWindowNative.GetSize(Handle);
        var cursor = PopupWindowNative.GetCursorPosition();
        var monitor = PopupWindowNative.GetMonitor(cursor);
        var scale = PopupWindowNative.GetScale(monitor);
        if (mode is FixedPointModeSettings fixedPoint)
        {
            return PopupLayout.OnScreen(
                PopupWindowNative.GetWorkArea(monitor), fixedPoint.Position,
                PopupLayout.ToPixels(fixedPoint.Margin, scale), width, height);
        }

        var anchored = (AnchoredModeSettings)mode;
        // At the caret when the foreground window shows one, else at the cursor.
        var anchor = mode is CaretModeSettings && PopupWindowNative.TryGetCaret(out var caret)
            ? caret
            : PopupLayout.AsAnchor(cursor);
        return PopupLayout.NearAnchor(anchor, anchored.Side, PopupLayout.ToPixels(anchored.Offset, scale), width, height);
    }

    private static SolidColorBrush ToBrush(System.Drawing.Color colour)
        => new(Color.FromArgb(colour.A, colour.R, colour.G, colour.B));
}
