/*
 * Builds the settings window entirely in code. The constructor adds the rows in display order,
 * each pairing a label with a control bound two-way to a property of the settings, which are also
 * the DataContext. It then wires the launch-at-sign-in box to the startup service and follows
 * Theme changes on the settings. The box starts disabled, and only ShowStartupState enables it,
 * once the service has reported a state on load or after a click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using CursorLang.Core.Models;
using CursorLang.Core.Services;

namespace CursorLang.Settings;

/// <summary>
/// One window bound to the loaded settings, a row a setting. Labels are bound through the
/// localisation indexer, so a change of language relabels the window at once.
/// </summary>
internal sealed class SettingsWindow : Window
{
    private readonly AppSettings _settings;
    private readonly LocalizationService _localization;
    private readonly IStartupService _startupService;
    /// <summary>
    /// Disabled until the service reports a state, so it cannot be clicked before the real state is
    /// known.
    /// </summary>
    private readonly CheckBox _launchAtSignIn = new() { IsEnabled = false };
    private readonly StackPanel _rows = new() { Margin = new Thickness(16) };

    public SettingsWindow(AppSettings settings, LocalizationService localization, IStartupService startupService)
    {
        _settings = settings;
        _localization = localization;
        _startupService = startupService;
        DataContext = settings;
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.CanMinimize;
        // The title follows the language through the same indexer binding as every row label.
        SetBinding(TitleProperty, Label("Title"));

        var languages = new ComboBox
        {
            ItemsSource = localization.AvailableLanguages,
            DisplayMemberPath = nameof(LanguageOption.Name),
            SelectedValuePath = nameof(LanguageOption.Code),
        };
        // SelectedValuePath makes the combo write the option's Code, not the option object, into
        // Language.
        AddRow("Language", languages, Selector.SelectedValueProperty, nameof(AppSettings.Language));
        AddChoice<AppTheme>("Theme", nameof(AppSettings.Theme));
        AddChoice<PopupPlacementMode>("PlacementMode", nameof(AppSettings.PlacementMode));
        // A text box bound to a number: WPF converts the text when it writes it back, and text
        // that does not convert leaves the property unchanged.
        AddRow("Duration", new TextBox(), TextBox.TextProperty, nameof(AppSettings.DurationMilliseconds));
        AddRow("UseCapsLockHotkey", new CheckBox(), ToggleButton.IsCheckedProperty, nameof(AppSettings.UseCapsLockHotkey));
        AddRow("CapsLockHold", new TextBox(), TextBox.TextProperty, nameof(AppSettings.CapsLockHoldMilliseconds));
        // Dotted paths reach into the mode objects the settings hold. For example, AtCursor.Side
        // sets Side on the cursor mode alone, so each mode keeps its own side.
        AddChoice<AnchorSide>("CursorSide", "AtCursor.Side");
        AddChoice<AnchorSide>("CaretSide", "AtCaret.Side");
        AddChoice<ScreenPosition>("FixedPosition", "FixedPoint.Position");
        AddRow("LaunchAtSignIn", _launchAtSignIn);
        AddRow("Version", new TextBlock { Text = AppVersion.Current.ToString() });
        Content = _rows;

        // The box is set from the service's answer, not from the clicked value, so a refused
        // change shows the state actually in force.
        _launchAtSignIn.Click += async (_, _) =>
            ShowStartupState(await _startupService.SetEnabledAsync(_launchAtSignIn.IsChecked == true));
        // The state is read once the window has loaded, and the box stays disabled until then.
        Loaded += async (_, _) => ShowStartupState(await _startupService.GetStateAsync());
        settings.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AppSettings.Theme))
            {
                ApplyTheme();
            }
        };
        // Called once here because the handler above reacts only to later changes.
        ApplyTheme();
    }

    /// <summary>Restores the window if minimised and brings it to the front.</summary>
    internal void BringToFront()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();
    }

    /// <summary>
    /// The path "[key]" calls the localisation indexer, so Label("Title") reads
    /// _localization["Title"]. It is OneWay because labels are never written back.
    /// </summary>
    private Binding Label(string key) => new($"[{key}]") { Source = _localization, Mode = BindingMode.OneWay };

    /// <summary>
    /// The items are the enum's own values, and SelectedItem binds that value directly, so each
    /// entry shows the value's name.
    /// </summary>
    private void AddChoice<TEnum>(string labelKey, string path) where TEnum : struct, Enum
        => AddRow(labelKey, new ComboBox { ItemsSource = Enum.GetValues<TEnum>() }, Selector.SelectedItemProperty, path);

    /// <summary>
    /// With no property, the control is added unbound, as for the startup box and the version text.
    /// </summary>
    private void AddRow(string labelKey, FrameworkElement control, DependencyProperty? property = null, string? path = null)
    {
        if (property is not null)
        {
            control.SetBinding(property, new Binding(path) { Mode = BindingMode.TwoWay });
        }
        var label = new TextBlock { Width = 260, VerticalAlignment = VerticalAlignment.Center };
        label.SetBinding(TextBlock.TextProperty, Label(labelKey));
        // Docked left, the label keeps its 260 units, and the control, added last, fills the rest
        // of the row.
        DockPanel.SetDock(label, Dock.Left);
        control.MinWidth = 160;
        _rows.Children.Add(new DockPanel { Margin = new Thickness(0, 4, 0, 4), Children = { label, control } });
    }

    /// <summary>The policy states and Unavailable are shown but cannot be changed from here.</summary>
    private void ShowStartupState(StartupState state)
    {
        // Checked for both enabled states, including the one set by policy.
        _launchAtSignIn.IsChecked = state is StartupState.Enabled or StartupState.EnabledByPolicy;
        // Only Enabled, Disabled and DisabledByUser leave the box clickable. For example,
        // DisabledByUser shows it enabled and unchecked.
        _launchAtSignIn.IsEnabled = state is not (StartupState.EnabledByPolicy or StartupState.DisabledByPolicy or StartupState.Unavailable);
    }

    /// <summary>Light and Dark set the window's colours; System leaves those of Windows.</summary>
    private void ApplyTheme()
    {
        switch (_settings.Theme)
        {
            case AppTheme.Light:
                Background = Brushes.White;
                Foreground = Brushes.Black;
                break;
            case AppTheme.Dark:
                Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
                Foreground = Brushes.White;
                break;
            // System, or any other value, clears the local colours so the window falls back to its
            // defaults.
            default:
                ClearValue(BackgroundProperty);
                ClearValue(ForegroundProperty);
                break;
        }
    }
}
