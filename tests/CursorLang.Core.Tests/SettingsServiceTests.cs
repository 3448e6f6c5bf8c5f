/*
 * Checks SettingsService against a temporary folder of its own. It covers where settings are read
 * from and written to, the defaults it falls back on, the delayed save after a change, and
 * reloading into the instance already handed out. It also covers how colours are stored and
 * parsed. The current path lies one folder below the inherited path, and Dispose deletes the whole
 * folder.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using CursorLang.Core.Models;
using CursorLang.Core.Services;

namespace CursorLang.Core.Tests;

/// <summary>Job 3 through SettingsService on a folder of the test's own.</summary>
public sealed class SettingsServiceTests : IDisposable
{
    /// <summary>
    /// The save delay given to each service, well under the five seconds that
    /// StubDesktop.Eventually waits.
    /// </summary>
    private static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(300);
    private readonly string _folder = Directory.CreateTempSubdirectory("cursorlang-").FullName;

    private string CurrentPath => Path.Combine(_folder, "current", "settings.json");

    private string InheritedPath => Path.Combine(_folder, "settings.json");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private SettingsService NewService() => new(CurrentPath, InheritedPath, Delay);

    private void WriteCurrent(string json)
    {
        // The current path's subfolder does not exist until something creates it, so it is made
        // before the file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(CurrentPath)!);
        File.WriteAllText(CurrentPath, json);
    }

    /// <summary>
    /// A Russian UI culture gives "ru", while German falls back to "en".
    /// </summary>
    [Theory]
    [InlineData("ru-RU", "ru")]
    [InlineData("de-DE", "en")]
    public void WithNoFileTheDefaultsFollowTheUiLanguage(string uiCulture, string language)
    {
        var before = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(uiCulture);
        try
        {
            using var service = NewService();
            Assert.Equal(language, service.Load().Language);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
        // Loading defaults writes nothing, even after the service is disposed.
        Assert.False(File.Exists(CurrentPath));
    }

    [Fact]
    public void MalformedFileReadsAsNone()
    {
        // The JSON is cut off midway. Load throws nothing and returns the same duration a fresh
        // AppSettings holds.
        WriteCurrent("{ \"DurationMilliseconds\": ");
        using var service = NewService();

        Assert.Equal(new AppSettings().DurationMilliseconds, service.Load().DurationMilliseconds);
    }

    [Fact]
    public void InheritedFileIsUsedAndWrittenToTheCurrentPath()
    {
        // Only the inherited path has a file. The second service reads the current path alone, so
        // its finding 900 shows that the first Load wrote the settings there.
        File.WriteAllText(InheritedPath, "{ \"DurationMilliseconds\": 900 }");
        using var service = NewService();

        Assert.Equal(900, service.Load().DurationMilliseconds);
        using var again = new SettingsService(CurrentPath, CurrentPath, Delay);
        Assert.Equal(900, again.Load().DurationMilliseconds);
    }

    [Fact]
    public void ChangeIsSavedAfterTheDelayWhileTheLoopPumps()
    {
        using var pump = new PumpThread();
        // The service is made and TrackChanges is called on the pumping thread, because the
        // delayed save needs that thread's loop to be pumping.
        var service = pump.Invoke(() =>
        {
            var created = NewService();
            created.TrackChanges();
            created.Load().PlacementMode = PopupPlacementMode.FixedPoint;
            return created;
        });

        // Straight after the change nothing is on disk yet. The file appears after the delay,
        // within the five seconds Eventually allows.
        Assert.False(File.Exists(CurrentPath));
        Assert.True(StubDesktop.Eventually(() => File.Exists(CurrentPath)));
        using var reader = new SettingsService(CurrentPath, CurrentPath, Delay);
        Assert.Equal(PopupPlacementMode.FixedPoint, reader.Load().PlacementMode);
        // Disposed on the pumping thread, which owns what TrackChanges set up.
        pump.Invoke(service.Dispose);
    }

    [Fact]
    public void ReloadCopiesIntoTheSameInstanceAndRaisesNestedChanges()
    {
        using var service = NewService();
        var settings = service.Load();
        var changed = new List<string?>();
        settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // A nested object in the file fills the nested settings, and the change it raises carries
        // a dotted name such as AtCursor.Side.
        WriteCurrent("{ \"UseCapsLockHotkey\": true, \"AtCursor\": { \"Side\": \"Left\" } }");

        service.Reload();

        // Reload copies into the existing AppSettings rather than replacing it, so holders of the
        // first reference and its PropertyChanged subscribers see the new values.
        Assert.Same(settings, service.Load());
        Assert.True(settings.UseCapsLockHotkey);
        Assert.Equal(AnchorSide.Left, settings.AtCursor.Side);
        Assert.Contains("UseCapsLockHotkey", changed);
        Assert.Contains("AtCursor.Side", changed);
    }

    [Fact]
    public void ColoursRoundTripAsAlphaRedGreenBlue()
    {
        // The first service is disposed before the file is read and a second service loads it.
        using (var service = NewService())
        {
            service.Load().FixedPoint.Background = Color.FromArgb(0x80, 0x10, 0x20, 0x30);
            service.Save();
        }
        // Alpha 0x80, then red 0x10, green 0x20 and blue 0x30, are written as "#80102030".
        Assert.Contains("\"#80102030\"", File.ReadAllText(CurrentPath));

        using var reader = NewService();
        Assert.Equal(Color.FromArgb(0x80, 0x10, 0x20, 0x30), reader.Load().FixedPoint.Background);
    }

    /// <summary>
    /// A six-digit hex gets full alpha FF, and a colour name resolves by name. An unknown name, a
    /// five-digit hex, a negative hex and a blank string each read as opaque black, 0xFF000000.
    /// </summary>
    [Theory]
    [InlineData("#102030", 0xFF102030)]
    [InlineData("Red", 0xFFFF0000)]
    [InlineData("NoSuchColour", 0xFF000000)]
    [InlineData("#12345", 0xFF000000)]
    [InlineData("#-12345", 0xFF000000)]
    [InlineData(" ", 0xFF000000)]
    public void ColoursAreReadAsTheConverterSays(string stored, uint argb)
    {
        WriteCurrent($"{{ \"AtCaret\": {{ \"Foreground\": \"{stored}\" }} }}");
        using var service = NewService();

        // ToArgb returns a signed int, so the unsigned expected value is reinterpreted with
        // unchecked to compare bit for bit.
        Assert.Equal(unchecked((int)argb), service.Load().AtCaret.Foreground.ToArgb());
    }
}
