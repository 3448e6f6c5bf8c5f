using System.Runtime.InteropServices;
using CursorLang.Core.Interop;

namespace CursorLang.Core.Services;

/// <summary>
/// The agent's hidden window that <see cref="SettingsSignal"/> finds by its class and posts to;
/// it reloads the settings in place, so everything holding them sees the change. A top-level
/// window rather than a message-only one, which FindWindow would not find. Its messages arrive
/// through the message loop of the thread that creates it.
/// </summary>
internal sealed class AgentWindow : IDisposable
{
    private readonly SettingsService _settingsService;
    // Held in a field so the delegate handed to native code is not collected while the window lives.
    private readonly AgentWindowNative.WindowProc _procedure;
    private nint _window;

    internal AgentWindow(SettingsService settingsService)
    {
        _settingsService = settingsService;
        _procedure = OnMessage;
        var windowClass = new AgentWindowNative.WindowClass
        {
            Size = (uint)Marshal.SizeOf<AgentWindowNative.WindowClass>(),
            Procedure = _procedure,
            Instance = ModuleNative.Current,
            ClassName = SettingsSignal.AgentWindowClass,
        };
        AgentWindowNative.RegisterClassEx(ref windowClass);
        // No WS_VISIBLE style: the window is never shown.
        _window = AgentWindowNative.CreateWindowEx(
            0, SettingsSignal.AgentWindowClass, string.Empty, 0, 0, 0, 0, 0, 0, 0, ModuleNative.Current, 0);
    }

    public void Dispose()
    {
        if (_window == 0)
        {
            return;
        }
        AgentWindowNative.DestroyWindow(_window);
        _window = 0;
        // The class holds this instance's procedure, so it goes with the window.
        AgentWindowNative.UnregisterClass(SettingsSignal.AgentWindowClass, ModuleNative.Current);
    }

    private nint OnMessage(nint window, uint message, nint wParam, nint lParam)
    {
        if (message == SettingsSignal.Message)
        {
            _settingsService.Reload();
            return 0;
        }
        return AgentWindowNative.DefWindowProc(window, message, wParam, lParam);
    }
}
