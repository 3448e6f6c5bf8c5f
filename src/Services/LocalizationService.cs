/*
 * Serves strings from the embedded Strings resources in the chosen language. A language change
 * raises notifications for both the language and the indexer, so bindings to this[key] refresh.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CursorLang.Core.Services;

public sealed class LocalizationService : ObservableObject, ILocalizationService
{
    /// <summary>
    /// The property name used to signal that every indexer value changed.
    /// </summary>
    public const string IndexerName = "Item[]";

    private static readonly ResourceManager Resources =
        new("CursorLang.Core.Resources.Strings", typeof(LocalizationService).Assembly);

    private CultureInfo _culture = CultureInfo.GetCultureInfo("en");

    public IReadOnlyList<LanguageOption> AvailableLanguages { get; } =
    [
        new("en", "English"),
        new("ru", "Русский"),
    ];

    /// <summary>
    /// Looks up a string for the active language, falling back to the key
    /// itself when no translation exists (useful while developing).
    /// </summary>
    public string this[string key] => Resources.GetString(key, _culture) ?? key;

    public string CurrentLanguage
    {
        get => _culture.TwoLetterISOLanguageName;
        set
        {
            // Blank or unchanged values return early, so no notifications fire.
            if (string.IsNullOrWhiteSpace(value) || value == CurrentLanguage)
            {
                return;
            }

            _culture = CultureInfo.GetCultureInfo(value);
            // Also sets the calling thread's UI culture, so other resource lookups follow the same
            // language.
            CultureInfo.CurrentUICulture = _culture;
            OnPropertyChanged(nameof(CurrentLanguage));
            OnPropertyChanged(IndexerName);
        }
    }
}
