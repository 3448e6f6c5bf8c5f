using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

/// <summary>
/// Connects layout changes to the layout popup. Construction subscribes nothing; the caller
/// owns the layout service and chooses when popups appear, and <see cref="Start"/> wires that choice in.
/// </summary>
public sealed class LayoutNotificationCoordinator : IDisposable
{
    private readonly IKeyboardLayoutService _layoutService;
    private readonly ILayoutPopupService _popupService;

    public LayoutNotificationCoordinator(IKeyboardLayoutService layoutService, ILayoutPopupService popupService)
    {
        _layoutService = layoutService;
        _popupService = popupService;
    }

    public void Start()
    {
        _layoutService.LayoutChanged += OnLayoutChanged;
        // Subscribes before starting so no change observed after Start can be missed.
        _layoutService.Start();
    }

    public void Dispose()
    {
        _layoutService.LayoutChanged -= OnLayoutChanged;
        // Stops the layout service this coordinator started, even though the caller owns it.
        _layoutService.Stop();
    }

    private void OnLayoutChanged(object? sender, LayoutChangedEventArgs e)
    {
        // Layout changes caused by switching windows are deliberately silent; only user switches
        // show the popup.
        if (e.Reason != LayoutChangeReason.UserSwitched)
        {
            return;
        }

        _popupService.Show(e.Layout);
    }
}
