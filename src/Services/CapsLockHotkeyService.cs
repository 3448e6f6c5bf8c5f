using System.Runtime.InteropServices;
using CursorLang.Core.Interop;
using CursorLang.Core.Models;
using CursorLang.Core.Threading;

namespace CursorLang.Core.Services;

/// <summary>
/// Takes CapsLock over through a low-level keyboard hook: its presses and releases are swallowed,
/// so capitals do not toggle, and turned into a tap or a hold. The hook and the hold timer run on
/// the thread that calls <see cref="Start"/>, which must pump <see cref="MessageLoop"/>.
/// </summary>
public sealed class CapsLockHotkeyService : ICapsLockHotkeyService, IDisposable
{
    private readonly AppSettings _settings;
    // Held in a field so the delegate handed to native code is not collected while hooked.
    private readonly KeyboardHookNative.HookProc _hookProc;
    private readonly MessageTimer _holdTimer = new();
    private nint _hook;
    private bool _isDown;
    private bool _isHeld;

    public CapsLockHotkeyService(AppSettings settings)
    {
        _settings = settings;
        _hookProc = OnKeyboardHook;
        _holdTimer.Tick += OnHoldTimerTick;
    }

    public event EventHandler? Tapped;

    public event EventHandler? HoldStarted;

    public event EventHandler? HoldEnded;

    public void Start()
    {
        if (_hook == 0)
        {
            _hook = KeyboardHookNative.Install(_hookProc);
        }
    }

    public void Stop()
    {
        if (_hook == 0)
        {
            return;
        }
        KeyboardHookNative.UnhookWindowsHookEx(_hook);
        _hook = 0;
        _holdTimer.Stop();
        _isDown = false;
        // A hold cut short by turning the setting off still ends, so its popup does not stay.
        if (_isHeld)
        {
            _isHeld = false;
            HoldEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        Stop();
        _holdTimer.Tick -= OnHoldTimerTick;
        _holdTimer.Dispose();
    }

    private nint OnKeyboardHook(int code, nint message, nint data)
    {
        // A negative code must be passed on untouched.
        if (code >= 0)
        {
            var key = Marshal.PtrToStructure<KeyboardHookNative.KeyInfo>(data);
            if (HandleKey(key.VirtualKey, key.Flags))
            {
                return 1;
            }
        }
        return KeyboardHookNative.CallNextHookEx(_hook, code, message, data);
    }

    /// <summary>
    /// Internal so tests can drive the key handling without a hook. Returns whether the key is
    /// swallowed: CapsLock typed by the user always is; injected input and other keys pass on.
    /// </summary>
    internal bool HandleKey(int virtualKey, int flags)
    {
        if (virtualKey != KeyboardHookNative.VirtualKeyCapital || (flags & KeyboardHookNative.FlagInjected) != 0)
        {
            return false;
        }

        if ((flags & KeyboardHookNative.FlagUp) == 0)
        {
            // Auto-repeat sends more presses while the key is held; only the first one counts.
            if (!_isDown)
            {
                _isDown = true;
                // Read at each press, so a changed setting applies to the next one.
                _holdTimer.Interval = _settings.CapsLockHoldDelay;
                _holdTimer.Start();
            }
            return true;
        }

        // A release whose press came before the hook is swallowed too, but means nothing.
        if (!_isDown)
        {
            return true;
        }
        _isDown = false;
        _holdTimer.Stop();
        if (_isHeld)
        {
            _isHeld = false;
            HoldEnded?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
        return true;
    }

    private void OnHoldTimerTick(object? sender, EventArgs e)
    {
        _holdTimer.Stop();
        _isHeld = true;
        HoldStarted?.Invoke(this, EventArgs.Empty);
    }
}
