using System.ComponentModel;
using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

/// <summary>
/// Joins the CapsLock hotkey and the layout service so that holding the key shows the same
/// layout popup as switching by any other means.
///
/// The services know nothing about each other: the hotkey service only says "held", the layout
/// service only reports the current layout. This class is the single place the two meet, which
/// keeps both reusable pieces independent and lets either one be replaced on its own.
/// </summary>
public sealed class CapsLockSwitchCoordinator : IDisposable
{
    private readonly ICapsLockHotkeyService _hotkeyService;
    private readonly IKeyboardLayoutService _layoutService;
    private readonly ILayoutPopupService _popupService;
    private readonly AppSettings _settings;

    public CapsLockSwitchCoordinator(
        ICapsLockHotkeyService hotkeyService,
        IKeyboardLayoutService layoutService,
        ILayoutPopupService popupService,
        AppSettings settings)
    {
        _hotkeyService = hotkeyService;
        _layoutService = layoutService;
        _popupService = popupService;
        _settings = settings;
    }

    public void Start()
    {
        _hotkeyService.Tapped += OnTapped;
        _hotkeyService.HoldStarted += OnHoldStarted;
        _hotkeyService.HoldEnded += OnHoldEnded;
        _settings.PropertyChanged += OnSettingsChanged;

        // Applies the current value at once, since the PropertyChanged subscription only reacts to
        // later changes.
        ApplySetting();
    }

    public void Dispose()
    {
        // Unsubscribes from settings first so a change arriving during teardown cannot restart the
        // hook.
        _settings.PropertyChanged -= OnSettingsChanged;
        _hotkeyService.Tapped -= OnTapped;
        _hotkeyService.HoldStarted -= OnHoldStarted;
        _hotkeyService.HoldEnded -= OnHoldEnded;
        // Stops the hook regardless of the setting so no keyboard hook outlives the coordinator.
        _hotkeyService.Stop();
    }

    private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any other setting change is ignored, so unrelated edits never restart the hook.
        if (e.PropertyName == nameof(AppSettings.UseCapsLockHotkey))
        {
            ApplySetting();
        }
    }

    // The hook is started and stopped to match the setting rather than left running and ignored:
    // while the user has declined the takeover, CapsLock is untouched and continues to behave as a
    // plain modifier. A hook that merely swallowed every key would still be a keyboard hook.
    private void ApplySetting()
    {
        if (_settings.UseCapsLockHotkey)
        {
            _hotkeyService.Start();
        }
        else
        {
            _hotkeyService.Stop();
        }
    }

    private void OnTapped(object? sender, EventArgs e)
    {
        // The popup for a tap comes from the layout service's own change notification, not from
        // here.
        _layoutService.SwitchToNext();
    }

    private void OnHoldStarted(object? sender, EventArgs e)
    {
        // Reads the layout at the moment the hold starts; the popup stays until HoldEnded hides
        // it.
        _popupService.ShowUntilHidden(_layoutService.Current);
    }

    private void OnHoldEnded(object? sender, EventArgs e)
    {
        _popupService.Hide();
    }
}
