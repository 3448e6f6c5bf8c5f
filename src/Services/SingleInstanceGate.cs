/*
 * Lets only one process per name suffix run, using a named mutex. Later launches can ask the
 * running one to show itself through a named auto-reset event. The owner waits on that event on
 * the thread pool and raises ActivationRequested for each signal, while other callers set the
 * event and return false.
 */
using System.Threading;
using CursorLang.Core.Interop;

namespace CursorLang.Core.Services;

public sealed class SingleInstanceGate(string nameSuffix) : IDisposable
{
    public const string AgentName = ".Agent";
    public const string SettingsName = ".Settings";
    private const string MutexName = "CursorLang.SingleInstance";
    private const string ActivationEventName = "CursorLang.ActivationRequest";
    /// <summary>
    /// The suffix, AgentName or SettingsName, gives each kind of process its own mutex and event,
    /// so neither blocks the other.
    /// </summary>
    private readonly string _mutexName = MutexName + nameSuffix;
    private readonly string _activationEventName = ActivationEventName + nameSuffix;
    private Mutex? _mutex;
    private EventWaitHandle? _activationRequest;
    private RegisteredWaitHandle? _activationWait;
    private bool _isOwner;

    public event EventHandler? ActivationRequested;

    public bool TryAcquire() => TryAcquire(showRunningInstance: true);

    public bool TryAcquire(bool showRunningInstance)
    {
        _mutex = new Mutex(false, _mutexName);
        try
        {
            // A zero timeout tests ownership without blocking.
            _isOwner = _mutex.WaitOne(TimeSpan.Zero, false);
        }
        catch (AbandonedMutexException)
        {
            // An abandoned mutex is still acquired by this wait, so the caller becomes the owner.
            _isOwner = true;
        }
        _activationRequest = new EventWaitHandle(false, EventResetMode.AutoReset, _activationEventName);
        if (!_isOwner)
        {
            if (showRunningInstance)
            {
                // The grant runs before Set, so it is done before the running instance handles the
                // request.
                ForegroundPermissionNative.GrantToAnyProcess();
                _activationRequest.Set();
            }
            return false;
        }
        _activationWait = ThreadPool.RegisterWaitForSingleObject(
            _activationRequest, OnActivationSignalled, null, Timeout.Infinite, false);
        return true;
    }

    public void Dispose()
    {
        _activationWait?.Unregister(null);
        _activationWait = null;
        _activationRequest?.Dispose();
        _activationRequest = null;
        // Only the owner releases the mutex; a non-owner just closes its handle.
        if (_isOwner)
        {
            _mutex?.ReleaseMutex();
            _isOwner = false;
        }
        _mutex?.Dispose();
        _mutex = null;
    }

    private void OnActivationSignalled(object? state, bool timedOut)
        => ActivationRequested?.Invoke(this, EventArgs.Empty);
}
