using System.Runtime.InteropServices;

namespace CursorLang.Core.Threading;

/// <summary>
/// A thread timer that ticks through the message loop of the thread that started it.
/// </summary>
internal sealed class MessageTimer : IDisposable
{
    private const uint MinimumIntervalMilliseconds = 10u;

    // Held in a field so the delegate handed to native code is not collected while the timer runs.
    private readonly TimerProc _callback;
    private nuint _id;

    [DllImport("user32.dll", EntryPoint = "SetTimer", SetLastError = true)]
    private static extern nuint SetTimer(nint hWnd, nuint nIDEvent, uint uElapse, TimerProc lpTimerFunc);

    [DllImport("user32.dll", EntryPoint = "KillTimer", SetLastError = true)]
    private static extern bool KillTimer(nint hWnd, nuint uIDEvent);

    internal MessageTimer()
    {
        _callback = OnTimer;
    }

    internal event EventHandler? Tick;

    internal TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);

    internal bool IsRunning => _id > 0;

    internal void Start()
    {
        // Starting again replaces the running timer, so Start never leaves two native timers
        // behind.
        Stop();

        // Rounds to whole milliseconds and raises anything under 10 ms, including zero or negative
        // intervals, to 10 ms; 100.4 ms becomes 100.
        var milliseconds = (uint)Math.Clamp(
            Math.Round(Interval.TotalMilliseconds),
            MinimumIntervalMilliseconds,
            int.MaxValue);
        // With no window, SetTimer picks the id itself; a zero result leaves IsRunning false.
        // Ticks arrive only while this thread pumps messages.
        _id = SetTimer(nint.Zero, 0, milliseconds, _callback);
    }

    internal void Stop()
    {
        if (_id == 0)
        {
            return;
        }

        KillTimer(nint.Zero, _id);
        _id = 0;
    }

    public void Dispose() => Stop();

    /// <summary>
    /// Runs on the thread that called Start, inside its message dispatch.
    /// </summary>
    private void OnTimer(nint window, uint message, nuint id, uint time)
    {
        Tick?.Invoke(this, EventArgs.Empty);
    }

    private delegate void TimerProc(nint hWnd, uint message, nuint idEvent, uint time);
}
