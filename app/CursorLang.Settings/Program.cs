using System.Windows;
using CursorLang.Core.Models;
using CursorLang.Core.Services;

namespace CursorLang.Settings;

internal static class Program
{
    [STAThread]
    private static int Main()
    {
        // A second copy brings the running window to the front through the gate, then exits.
        using var gate = new SingleInstanceGate(SingleInstanceGate.SettingsName);
        if (!gate.TryAcquire())
        {
            return 0;
        }

        // Disposed after the window closes, which flushes a save still waiting on its delay.
        using var settingsService = new SettingsService();
        var settings = settingsService.Load();
        settingsService.TrackChanges();

        var localization = new LocalizationService { CurrentLanguage = settings.Language };
        settings.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AppSettings.Language))
            {
                localization.CurrentLanguage = settings.Language;
            }
        };

        var window = new SettingsWindow(settings, localization, new StartupService());
        // Both signals arrive on the thread pool, so they are handed to the window's thread.
        using var closeSignal = new SettingsCloseSignal();
        closeSignal.CloseRequested += (_, _) => window.Dispatcher.BeginInvoke(window.Close);
        closeSignal.Listen();
        gate.ActivationRequested += (_, _) => window.Dispatcher.BeginInvoke(window.BringToFront);

        return new Application().Run(window);
    }
}
