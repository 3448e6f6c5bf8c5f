using System.Diagnostics;
using CursorLang.Core.Services;
using CursorLang.Core.Threading;

namespace CursorLang;

/// <summary>
/// The agent: no main window, only the layout popup. Everything runs on the main thread, whose
/// MessageLoop pumps the poll timer, the keyboard hook, the agent window and the WPF popup alike.
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // A copy started by hand asks the running one to show itself; one started at sign-in
        // exits quietly.
        var automatic = StartupLaunch.IsAutomatic(args);
        using var gate = new SingleInstanceGate(SingleInstanceGate.AgentName);
        if (!gate.TryAcquire(showRunningInstance: !automatic))
        {
            return 0;
        }
        gate.ActivationRequested += (_, _) => OpenSettings();

        using var settingsService = new SettingsService();
        var settings = settingsService.Load();
        using var agentWindow = new AgentWindow(settingsService);
        using var layoutService = new KeyboardLayoutService(new KeyboardLayoutOptions());
        using var popupService = new LayoutPopupService(settings);
        using var hotkeyService = new CapsLockHotkeyService(settings);
        using var notifications = new LayoutNotificationCoordinator(layoutService, popupService);
        using var capsLock = new CapsLockSwitchCoordinator(hotkeyService, layoutService, popupService, settings);
        notifications.Start();
        capsLock.Start();
        return MessageLoop.Run();
    }

    /// <summary>Runs on the thread pool, where the gate raises its event.</summary>
    private static void OpenSettings()
    {
        if (AgentExecutable.SettingsPath is { } path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
