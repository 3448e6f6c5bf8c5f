/*
 * Looks up labels by key in the chosen language and lists the languages offered.
 */
using System.Collections.Generic;

namespace CursorLang.Core.Services;

public interface ILocalizationService
{
    string this[string key] { get; }

    string CurrentLanguage { get; set; }

    IReadOnlyList<LanguageOption> AvailableLanguages { get; }
}
