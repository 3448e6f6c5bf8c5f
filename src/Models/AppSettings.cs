/*
 * Holds the user's settings as observable properties that serialize to JSON, with one nested
 * settings object for each popup placement mode. The constructor subscribes to each nested object
 * and re-raises its changes under names like "AtCaret.X", so a single PropertyChanged handler on
 * this object sees every edit.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CursorLang.Core.Models;

public sealed partial class AppSettings : ObservableObject
{
    [ObservableProperty] private string _language = "en";
    [ObservableProperty] private AppTheme _theme;
    [ObservableProperty] private PopupPlacementMode _placementMode;
    [ObservableProperty] private double _durationMilliseconds = 500;
    [ObservableProperty] private bool _useCapsLockHotkey;
    [ObservableProperty] private double _capsLockHoldMilliseconds = 300;

    /// <summary>
    /// Picks the nested settings for the active PlacementMode, and any value other than AtCaret or
    /// FixedPoint falls back to AtCursor; OnPlacementModeChanged raises its change.
    /// </summary>
    [JsonIgnore]
    public PopupModeSettings Current => PlacementMode switch
    {
        PopupPlacementMode.AtCaret => AtCaret,
        PopupPlacementMode.FixedPoint => FixedPoint,
        _ => AtCursor
    };

    /// <summary>
    /// For example, the default 500 gives half a second.
    /// </summary>
    [JsonIgnore] public TimeSpan Duration => TimeSpan.FromMilliseconds(DurationMilliseconds);
    [JsonIgnore] public TimeSpan CapsLockHoldDelay => TimeSpan.FromMilliseconds(CapsLockHoldMilliseconds);

    /// <summary>
    /// Populate makes the deserializer fill this existing instance rather than replace it, so the
    /// handler attached in the constructor stays attached.
    /// </summary>
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public CursorModeSettings AtCursor { get; } = new();

    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public CaretModeSettings AtCaret { get; } = new();

    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public FixedPointModeSettings FixedPoint { get; } = new();

    public AppSettings()
    {
        AtCursor.PropertyChanged += OnModeChanged;
        AtCaret.PropertyChanged += OnModeChanged;
        FixedPoint.PropertyChanged += OnModeChanged;
    }

    /// <summary>
    /// Copies values into the existing objects instead of swapping them, so handlers stay attached;
    /// each property whose value differs raises its own change.
    /// </summary>
    public void CopyFrom(AppSettings other)
    {
        Language = other.Language;
        Theme = other.Theme;
        PlacementMode = other.PlacementMode;
        DurationMilliseconds = other.DurationMilliseconds;
        UseCapsLockHotkey = other.UseCapsLockHotkey;
        CapsLockHoldMilliseconds = other.CapsLockHoldMilliseconds;
        AtCursor.CopyFrom(other.AtCursor);
        AtCaret.CopyFrom(other.AtCaret);
        FixedPoint.CopyFrom(other.FixedPoint);
    }

    partial void OnPlacementModeChanged(PopupPlacementMode value) => OnPropertyChanged(nameof(Current));

    private void OnModeChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => OnPropertyChanged($"{NameOfMode(sender)}.{e.PropertyName}");

    /// <summary>
    /// Compares by reference, and names any other sender AtCursor.
    /// </summary>
    private string NameOfMode(object? mode) => mode == AtCaret
        ? nameof(AtCaret) : mode == FixedPoint ? nameof(FixedPoint) : nameof(AtCursor);
}
