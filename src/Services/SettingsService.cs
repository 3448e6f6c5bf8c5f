/*
 * Loads, caches and saves the one AppSettings instance as indented JSON. Load reads the file once,
 * trying the unpackaged folder next (and saving what it finds to the current location), and
 * otherwise builds defaults. After TrackChanges, each property change restarts a timer, so a burst
 * of edits is written once after the delay passes quietly. A successful save posts a message to a
 * running agent; Dispose writes any edits still pending.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.Storage;
using CursorLang.Core.Interop;
using CursorLang.Core.Models;
using CursorLang.Core.Threading;

namespace CursorLang.Core.Services;

public sealed class SettingsService : IDisposable
{
    private const string FileName = "settings.json";
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        Converters = { new ColorJsonConverter(), new JsonStringEnumConverter() }
    };
    private static readonly TimeSpan SaveDelay = TimeSpan.FromMilliseconds(500);

    private readonly string _filePath;
    private readonly string _inheritedFilePath;
    private readonly MessageTimer _saveTimer;
    private AppSettings? _settings;
    private bool _isTrackingChanges;

    public SettingsService()
        : this(
            Path.Combine(GetSettingsFolder(), FileName),
            Path.Combine(GetSeparateInstallFolder(), FileName),
            SaveDelay)
    {
    }

    internal SettingsService(string filePath, string inheritedFilePath, TimeSpan saveDelay)
    {
        _filePath = filePath;
        _inheritedFilePath = inheritedFilePath;
        _saveTimer = new MessageTimer { Interval = saveDelay };
        _saveTimer.Tick += OnSaveTimerTick;
    }

    public AppSettings Load() => _settings ??= ReadOrInherit();

    private AppSettings ReadOrInherit()
    {
        var current = ReadFile(_filePath);
        // When packaged, the file lives in the package's local folder, and a missing file there is
        // looked for in the unpackaged folder. Unpackaged, both paths are equal and this step is
        // skipped.
        var migrateToCurrentFolder = current is null && _filePath != _inheritedFilePath;
        if (migrateToCurrentFolder)
        {
            current = ReadFile(_inheritedFilePath);
            migrateToCurrentFolder = current is not null;
        }

        _settings = current ?? CreateDefault();
        if (migrateToCurrentFolder)
        {
            // _settings is assigned first because Save does nothing while it is null.
            Save();
        }
        return _settings;
    }

    public void TrackChanges()
    {
        // The flag stops a second call from adding a second handler.
        if (_isTrackingChanges)
        {
            return;
        }
        Load().PropertyChanged += OnSettingsChanged;
        _isTrackingChanges = true;
    }

    public void Reload()
    {
        if (_settings is null)
        {
            return;
        }
        var current = ReadFile(_filePath);
        if (current is not null)
        {
            // Copies into the existing instance so bindings and the tracking handler stay
            // attached, and a missing or unreadable file leaves the current values. When tracking,
            // each value this changes also schedules a save.
            _settings.CopyFrom(current);
        }
    }

    public void Save()
    {
        if (_settings is null)
        {
            return;
        }
        // Cancels any pending delayed save, since this call writes the latest values.
        _saveTimer.Stop();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            var temporaryFile = _filePath + ".tmp";
            File.WriteAllText(temporaryFile, JsonSerializer.Serialize(_settings, SerializerOptions));
            // Writing a temporary file and moving it over the target means a reader sees the old
            // file or the whole new one, never a partial write.
            File.Move(temporaryFile, _filePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // On failure the agent is not signalled.
            return;
        }
        SettingsSignal.NotifyAgent();
    }

    public void Dispose()
    {
        _saveTimer.Tick -= OnSaveTimerTick;
        _saveTimer.Dispose();
        if (_settings is not null && _isTrackingChanges)
        {
            _settings.PropertyChanged -= OnSettingsChanged;
            _isTrackingChanges = false;
            // Flushes edits still waiting on the timer, which was disposed above and will not
            // tick.
            Save();
        }
    }

    private static string GetSettingsFolder()
    {
        if (!PackageIdentityNative.IsPackaged)
        {
            return GetSeparateInstallFolder();
        }
        return ApplicationData.Current.LocalFolder.Path;
    }

    private static string GetSeparateInstallFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CursorLang");
    }

    private static AppSettings? ReadFile(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), SerializerOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    private static AppSettings CreateDefault()
    {
        var language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Only Russian is taken from the UI culture; every other language starts as English.
        return new AppSettings { Language = language == "ru" ? "ru" : "en" };
    }

    private void OnSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        _saveTimer.Stop();
        // Stop then Start restarts the countdown: with the 500 ms default, edits at 0 and 300 ms
        // are saved once, at about 800 ms.
        _saveTimer.Start();
    }

    private void OnSaveTimerTick(object? sender, EventArgs e) => Save();
}
