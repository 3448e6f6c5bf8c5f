/*
 * Runs the services and coordinators together, as the agent joins them, on a PumpThread against
 * the desktop that StubDesktop drives by pressing keys and setting the foreground window. Setup
 * happens through Invoke so that timers and hooks belong to the pumping thread, and results are
 * awaited with Eventually, which polls for up to five seconds.
 */
using CursorLang.Core.Models;
using CursorLang.Core.Services;

namespace CursorLang.Core.Tests;

/// <summary>
/// The jobs as the agent joins them, on a thread that pumps MessageLoop, with the Windows API
/// played by the stand-in in stubs/.
/// </summary>
public sealed class StubDesktopTests : IDisposable
{
    private const ushort English = 0x0409;
    private readonly PumpThread _pump = new();
    private readonly RecordingPopup _popup = new();
    private readonly List<IDisposable> _owned = [];

    /// <summary>
    /// Each test starts with an English window in the foreground.
    /// </summary>
    public StubDesktopTests() => StubDesktop.StubBringWindowToForeground(English);

    public void Dispose()
    {
        // Everything is disposed on the pumping thread that created it, before that thread is
        // stopped.
        _pump.Invoke(() => _owned.ForEach(owned => owned.Dispose()));
        _pump.Dispose();
    }

    private T Own<T>(T owned) where T : IDisposable
    {
        // Inserting at the front keeps the list newest first. The coordinator, hotkey and service
        // made in that order are therefore disposed coordinator first and service last.
        _owned.Insert(0, owned);
        return owned;
    }

    [Fact]
    public void LayoutServiceReportsTheSwitchItAskedFor()
    {
        var changes = new List<LayoutChangedEventArgs>();
        // Setup runs on the pumping thread, where the handler also adds to changes, so the list is
        // read back through Invoke as well.
        var layouts = _pump.Invoke(() =>
        {
            var service = Own(new KeyboardLayoutService(new KeyboardLayoutOptions()));
            service.LayoutChanged += (_, e) => changes.Add(e);
            service.Start();
            service.SwitchToNext();
            return service;
        });

        // SwitchToNext only asks. The change arrives later as a single LayoutChanged to RU,
        // reported as the user's switch and matching Current.
        Assert.True(StubDesktop.Eventually(() => _pump.Invoke(() => changes.Count) > 0));
        var change = _pump.Invoke(() => changes.Single());
        Assert.Equal(("RU", LayoutChangeReason.UserSwitched), (change.Layout.ShortName, change.Reason));
        Assert.Equal(change.Layout, layouts.Current);
    }

    private (AppSettings Settings, KeyboardLayoutService Layouts) StartCapsLock(bool useCapsLock)
    {
        // Holding the key 200 ms: a press released sooner is a tap, and one held longer starts a
        // hold.
        var settings = new AppSettings { UseCapsLockHotkey = useCapsLock, CapsLockHoldMilliseconds = 200 };
        var layouts = _pump.Invoke(() =>
        {
            var service = Own(new KeyboardLayoutService(new KeyboardLayoutOptions()));
            var hotkey = Own(new CapsLockHotkeyService(settings));
            Own(new CapsLockSwitchCoordinator(hotkey, service, _popup, settings)).Start();
            return service;
        });
        return (settings, layouts);
    }

    [Fact]
    public void CapsLockTapSwitchesToTheNextLayout()
    {
        var (_, layouts) = StartCapsLock(useCapsLock: true);

        // Press returns false when a hook swallows the key, so neither CapsLock edge reaches the
        // system.
        Assert.False(StubDesktop.Press(StubDesktop.CapsLock, up: false));
        Assert.False(StubDesktop.Press(StubDesktop.CapsLock, up: true));

        Assert.True(StubDesktop.Eventually(() => layouts.Current.ShortName == "RU"));
        // A tap switches the layout without any popup call.
        Assert.Empty(_popup.Calls);
    }

    [Fact]
    public void CapsLockHoldShowsTheLayoutUntilReleased()
    {
        StartCapsLock(useCapsLock: true);

        StubDesktop.Press(StubDesktop.CapsLock, up: false);
        // Held past 200 ms, the key brings up ShowUntilHidden with the layout still EN.
        Assert.True(StubDesktop.Eventually(() => _popup.Calls.Length > 0));
        // Repeats while held change nothing.
        Assert.False(StubDesktop.Press(StubDesktop.CapsLock, up: false));
        Assert.Equal(["ShowUntilHidden EN"], _popup.Calls);

        StubDesktop.Press(StubDesktop.CapsLock, up: true);
        // The release after a hold adds exactly one call, Hide.
        Assert.True(StubDesktop.Eventually(() => _popup.Calls.Length == 2));
        Assert.Equal("Hide", _popup.Calls[1]);
    }

    [Fact]
    public void CapsLockPassesOnWhileTheSettingIsOff()
    {
        var (settings, layouts) = StartCapsLock(useCapsLock: true);
        // An ordinary key passes through while the hotkey is on.
        Assert.True(StubDesktop.Press('A', up: false));

        // Turning the setting off on the pumping thread is enough, with no restart: CapsLock then
        // passes through both ways and the layout stays EN.
        _pump.Invoke(() => settings.UseCapsLockHotkey = false);

        Assert.True(StubDesktop.Press(StubDesktop.CapsLock, up: false));
        Assert.True(StubDesktop.Press(StubDesktop.CapsLock, up: true));
        Assert.Equal("EN", layouts.Current.ShortName);
    }

    [Fact]
    public void SavedSettingsReachTheAgentWindow()
    {
        var folder = Directory.CreateTempSubdirectory("cursorlang-").FullName;
        var path = Path.Combine(folder, "settings.json");
        var delay = TimeSpan.FromMilliseconds(100);
        // The agent's service and window live on the pumping thread. A second service on the same
        // path saves from the test thread, and the agent's own settings instance shows 1234 within
        // five seconds.
        var agentSettings = _pump.Invoke(() =>
        {
            var agentService = Own(new SettingsService(path, path, delay));
            Own(new AgentWindow(agentService));
            return agentService.Load();
        });

        using (var editor = new SettingsService(path, path, delay))
        {
            editor.Load().DurationMilliseconds = 1234;
            editor.Save();
        }

        Assert.True(StubDesktop.Eventually(() => agentSettings.DurationMilliseconds == 1234));
        Directory.Delete(folder, recursive: true);
    }
}
