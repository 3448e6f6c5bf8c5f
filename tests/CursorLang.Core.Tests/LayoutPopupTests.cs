/*
 * Drives KeyboardLayoutService by hand through Poll, with the foreground window and locale id read
 * from fields, and checks which popup calls LayoutNotificationCoordinator makes. Only a layout
 * change inside the window already known counts as the user's switch.
 */
using CursorLang.Core.Services;

namespace CursorLang.Core.Tests;

/// <summary>Job 1 through KeyboardLayoutService and LayoutNotificationCoordinator, polled by hand.</summary>
public sealed class LayoutPopupTests : IDisposable
{
    private const int English = 0x0409;
    private const int Russian = 0x0419;
    private readonly RecordingPopup _popup = new();
    private readonly KeyboardLayoutService _layouts;
    private readonly LayoutNotificationCoordinator _coordinator;
    private nint _window = 1;
    private int _localeId = English;

    public LayoutPopupTests()
    {
        // The two lambdas read _window and _localeId at every Poll, so a test changes the desktop
        // just by assigning those fields before polling.
        _layouts = new KeyboardLayoutService(new KeyboardLayoutOptions(), () => _window, () => _localeId, () => { });
        _coordinator = new LayoutNotificationCoordinator(_layouts, _popup);
        _coordinator.Start();
    }

    public void Dispose()
    {
        _coordinator.Dispose();
        _layouts.Dispose();
    }

    [Fact]
    public void UserSwitchShowsTheNewLayout()
    {
        _localeId = Russian;
        _layouts.Poll();

        Assert.Equal(["Show RU"], _popup.Calls);
    }

    [Fact]
    public void StartAndAnUnchangedLayoutShowNothing()
    {
        _layouts.Poll();

        Assert.Empty(_popup.Calls);
    }

    [Fact]
    public void SwitchThatCameWithAWindowChangeShowsNothing()
    {
        // Window and locale change in the same poll, so the new layout belongs to the new window
        // rather than to a user switch.
        _window = 2;
        _localeId = Russian;
        _layouts.Poll();
        Assert.Empty(_popup.Calls);

        // The new window is now the known one, so the next switch in it is the user's.
        _localeId = English;
        _layouts.Poll();
        Assert.Equal(["Show EN"], _popup.Calls);
    }

    [Fact]
    public void PollWithNoForegroundWindowShowsNothingAndKeepsTheLastWindow()
    {
        // A zero handle means no foreground window. The Russian locale is not taken up then, so
        // window 1 stays the known window and the next poll there reports RU as a switch.
        _window = 0;
        _localeId = Russian;
        _layouts.Poll();
        Assert.Empty(_popup.Calls);

        _window = 1;
        _layouts.Poll();
        Assert.Equal(["Show RU"], _popup.Calls);
    }
}
