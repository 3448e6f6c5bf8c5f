/*
 * Turns a locale id into a keyboard layout entry, using .NET culture data for an uppercase
 * two-letter short name and a native-language display name, or a hex label when no culture
 * matches.
 */
using System.Globalization;

namespace CursorLang.Core.Models;

public sealed record KeyboardLayout(int LocaleId, string ShortName, string DisplayName)
{
    public static KeyboardLayout FromLocaleId(int localeId)
    {
        var culture = TryGetCulture(localeId);
        if (culture is null)
        {
            // When no culture matches, the id appears as four or more hex digits, so 4660 becomes
            // "0x1234" for both names.
            var fallback = $"0x{localeId:X4}";
            return new KeyboardLayout(localeId, fallback, fallback);
        }

        var shortName = culture.TwoLetterISOLanguageName.ToUpperInvariant();
        return new KeyboardLayout(localeId, shortName, $"{shortName} — {culture.NativeName}");
    }

    /// <summary>
    /// Returns null for ids that .NET does not recognize, instead of throwing, so that FromLocaleId
    /// can use the hex label.
    /// </summary>
    private static CultureInfo? TryGetCulture(int localeId)
    {
        try
        {
            return new CultureInfo(localeId);
        }
        catch (CultureNotFoundException)
        {
            return null;
        }
    }
}
