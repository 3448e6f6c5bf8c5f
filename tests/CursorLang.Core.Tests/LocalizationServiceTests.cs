/*
 * Checks that labels follow CurrentLanguage, that a change is raised under
 * LocalizationService.IndexerName, and that an unknown key comes back as the key itself.
 */
using System.Globalization;
using CursorLang.Core.Services;

namespace CursorLang.Core.Tests;

public sealed class LocalizationServiceTests
{
    [Fact]
    public void LabelsFollowTheCurrentLanguageAndMissingKeysShowThemselves()
    {
        // Saved and put back in finally, because SettingsServiceTests picks its default language
        // from CurrentUICulture.
        var before = CultureInfo.CurrentUICulture;
        var localization = new LocalizationService();
        var changed = new List<string?>();
        localization.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        try
        {
            localization.CurrentLanguage = "ru";
            Assert.Equal("Язык", localization["Language"]);
            Assert.Contains(LocalizationService.IndexerName, changed);

            localization.CurrentLanguage = "en";
            Assert.Equal("Language", localization["Language"]);
            Assert.Equal("NoSuchLabel", localization["NoSuchLabel"]);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }
}
