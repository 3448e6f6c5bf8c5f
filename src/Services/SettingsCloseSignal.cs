using System;
using System.Threading;

namespace CursorLang.Core.Services;

/// <summary>
/// A named event used to close an already-running settings window. Another process
/// signals it via RequestClose; the running instance listens on a ThreadPool wait
/// and raises CloseRequested on that ThreadPool thread.
/// </summary>
internal sealed class SettingsCloseSignal : IDisposable
{
    private const string EventName = "CursorLang.CloseSettings";

    private readonly string _eventName;
    private EventWaitHandle? _request;
    private RegisteredWaitHandle? _wait;

    internal SettingsCloseSignal(string nameSuffix = "")
    {
        // RequestClose must pass the same suffix to reach this listener.
        _eventName = EventName + nameSuffix;
    }

    /// <summary>Raised (on a ThreadPool thread) when a close request arrives.</summary>
    internal event EventHandler? CloseRequested;

    /// <summary>Signals a running settings instance to close. Returns false if none is listening.</summary>
    internal static bool RequestClose(string nameSuffix = "")
    {
        // Opening, never creating, the event means a missing listener yields false instead of
        // leaving a signal nobody waits on.
        if (!EventWaitHandle.TryOpenExisting(EventName + nameSuffix, out var request))
            return false;
        using (request)
            return request.Set();
    }

    /// <summary>Start listening for close requests (call once on the settings instance).</summary>
    internal void Listen()
    {
        if (_request is not null) return;
        // Auto-reset wakes the ThreadPool wait once per Set; because the wait repeats, every later
        // request raises CloseRequested again.
        _request = new EventWaitHandle(false, EventResetMode.AutoReset, _eventName);
        _wait = ThreadPool.RegisterWaitForSingleObject(
            _request, OnCloseSignalled, state: null, Timeout.Infinite, executeOnlyOnce: false);
    }

    public void Dispose()
    {
        // Unregister before disposing the handle the registered wait still holds.
        _wait?.Unregister(null);
        _wait = null;
        _request?.Dispose();
        _request = null;
    }

    private void OnCloseSignalled(object? state, bool timedOut)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
