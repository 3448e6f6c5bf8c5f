using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using CursorLang.Core.Models;
using CursorLang.Core.Services;
using CursorLang.Core.Threading;

// The stand-in keeps one desktop for the process: one foreground window, one set of hooks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CursorLang.Core.Tests;

/// <summary>Records what the coordinators ask of the popup, from whichever thread asks.</summary>
internal sealed class RecordingPopup : ILayoutPopupService
{
    private readonly ConcurrentQueue<string> _calls = new();

    public string[] Calls => [.. _calls];

    public void Show(KeyboardLayout layout) => _calls.Enqueue($"Show {layout.ShortName}");

    public void ShowUntilHidden(KeyboardLayout layout) => _calls.Enqueue($"ShowUntilHidden {layout.ShortName}");

    public void Hide() => _calls.Enqueue("Hide");
}

/// <summary>
/// A thread that pumps MessageLoop, as the agent's main thread does; timers, hooks and windows
/// made through Invoke belong to it.
/// </summary>
internal sealed class PumpThread : IDisposable
{
    private readonly ConcurrentQueue<Action> _work = new();
    private readonly Thread _thread;
    private volatile bool _stopping;

    public PumpThread()
    {
        using var started = new ManualResetEventSlim();
        _thread = new Thread(() =>
        {
            using var timer = new MessageTimer { Interval = TimeSpan.FromMilliseconds(10) };
            timer.Tick += (_, _) =>
            {
                while (_work.TryDequeue(out var action))
                {
                    action();
                }
                if (_stopping)
                {
                    MessageLoop.Quit();
                }
            };
            timer.Start();
            started.Set();
            MessageLoop.Run();
        }) { IsBackground = true };
        _thread.Start();
        started.Wait();
    }

    public T Invoke<T>(Func<T> function)
    {
        T result = default!;
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        _work.Enqueue(() =>
        {
            try { result = function(); }
            catch (Exception exception) { error = ExceptionDispatchInfo.Capture(exception); }
            done.Set();
        });
        Assert.True(done.Wait(TimeSpan.FromSeconds(5)), "the pumping thread did not run the call");
        error?.Throw();
        return result;
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    public void Dispose()
    {
        _stopping = true;
        _thread.Join(TimeSpan.FromSeconds(5));
    }
}

/// <summary>The user's part, played through the stand-in's own exports.</summary>
internal static class StubDesktop
{
    internal const int CapsLock = 0x14;

    [DllImport("user32.dll")]
    internal static extern nint StubBringWindowToForeground(ushort layout);

    [DllImport("user32.dll")]
    private static extern int StubPressKey(uint virtualKey, int up);

    /// <summary>Returns whether the key reached the system rather than being swallowed by a hook.</summary>
    internal static bool Press(int virtualKey, bool up) => StubPressKey((uint)virtualKey, up ? 1 : 0) != 0;

    internal static bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5));
}
