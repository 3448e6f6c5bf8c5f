using CursorLang.Core.Interop;
using CursorLang.Core.Models;
using CursorLang.Core.Threading;

namespace CursorLang.Core.Services;

public sealed class KeyboardLayoutOptions
{
    /// <summary>
    /// How often the active window is inspected for a new layout.
    ///
    /// Polling is a compromise deliberately chosen over a WinEvent hook. Setting
    /// <c>WINEVENT_OUTOFCONTEXT</c> on an event hook attaches it to the thread that registered it,
    /// and the message queue a hook thread would need serialises every foreground change through
    /// that same thread — so a single busy application would delay switch notifications for the
    /// whole desktop. A timer is a flat, predictable 150 ms on any system and keeps the message
    /// thread quiet; its only cost is that it has to be run continuously, which is acceptable
    /// precisely because 150 ms is imperceptible for a popup that says "RU" or "EN".
    /// </summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromMilliseconds(150);
}

public sealed class KeyboardLayoutService : IKeyboardLayoutService
{
    private readonly MessageTimer _pollTimer;
    private readonly Func<nint> _getForegroundWindow;
    private readonly Func<int> _getActiveLocaleId;
    private readonly Action _requestNextLayout;
    private nint _lastForegroundWindow;

    public KeyboardLayoutService(KeyboardLayoutOptions options)
        : this(
            options,
            KeyboardLayoutNative.GetForegroundWindow,
            KeyboardLayoutNative.GetActiveLocaleId,
            KeyboardLayoutNative.RequestNextLayout)
    {
    }

    internal KeyboardLayoutService(
        KeyboardLayoutOptions options,
        Func<nint> getForegroundWindow,
        Func<int> getActiveLocaleId,
        Action requestNextLayout)
    {
        _getForegroundWindow = getForegroundWindow;
        _getActiveLocaleId = getActiveLocaleId;
        _requestNextLayout = requestNextLayout;

        _pollTimer = new MessageTimer { Interval = options.PollInterval };
        _pollTimer.Tick += OnTick;
    }

    public event EventHandler<LayoutChangedEventArgs>? LayoutChanged;

    /// <summary>
    /// Read live on every access rather than from the last polled value.
    /// </summary>
    public KeyboardLayout Current => KeyboardLayout.FromLocaleId(_getActiveLocaleId());

    public void Start()
    {
        // Priming both snapshots here rather than lazily on the first tick is what makes starting
        // silent: without it, the state observed during startup would be reported as a switch the
        // moment the first poll ran. The notification has to mean "the user changed something".
        _lastForegroundWindow = _getForegroundWindow();
        // Starts as -1 so, even before Start, the first real locale read differs from it.
        _lastLocaleId = _getActiveLocaleId();

        _pollTimer.Start();
    }

    public void Stop() => _pollTimer.Stop();

    public void SwitchToNext() => _requestNextLayout();

    public void Dispose()
    {
        _pollTimer.Tick -= OnTick;
        _pollTimer.Dispose();
    }

    private void OnTick(object? sender, EventArgs e) => Poll();

    /// <summary>
    /// Internal so tests can drive a poll directly through the injected delegates without a timer.
    /// </summary>
    internal void Poll()
    {
        var window = _getForegroundWindow();
        // A zero handle also skips updating the window snapshot, so the next real window is
        // compared with the one before the gap.
        if (window == nint.Zero)
        {
            // No foreground window at all — on the lock screen this thread has no input
            // desktop, and GetForegroundWindow returns nothing. Leave the last known state
            // untouched rather than reporting a switch to an unknown layout, so the popup
            // resumes recognising the current language the moment the session is usable again.
            return;
        }

        // The window snapshot is updated even when the locale has not changed, so a later switch
        // in the same window counts as the user's.
        var windowChanged = window != _lastForegroundWindow;
        _lastForegroundWindow = window;

        var localeId = _getActiveLocaleId();
        if (localeId == _lastLocaleId)
        {
            return;
        }

        _lastLocaleId = localeId;

        // A locale change seen together with a new foreground window is attributed to the window
        // switch, since each window keeps its own layout.
        var reason = windowChanged ? LayoutChangeReason.WindowSwitched : LayoutChangeReason.UserSwitched;
        LayoutChanged?.Invoke(this, new LayoutChangedEventArgs(KeyboardLayout.FromLocaleId(localeId), reason));
    }

    private int _lastLocaleId = -1;
}
