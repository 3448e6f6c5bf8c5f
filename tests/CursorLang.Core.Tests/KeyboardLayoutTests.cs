/*
 * Checks how KeyboardLayout.FromLocaleId names a locale id: a known id gets a short code and a
 * display name, and an unknown id gets its hex form as both names.
 */
using CursorLang.Core.Models;

namespace CursorLang.Core.Tests;

public sealed class KeyboardLayoutTests
{
    [Fact]
    public void KnownLocaleIdGivesTheLanguageNames()
    {
        var layout = KeyboardLayout.FromLocaleId(0x0419);

        Assert.Equal("RU", layout.ShortName);
        Assert.Equal("RU — русский (Россия)", layout.DisplayName);
    }

    [Fact]
    public void UnknownLocaleIdFallsBackToHex()
    {
        var layout = KeyboardLayout.FromLocaleId(0xABCD);

        Assert.Equal(new KeyboardLayout(0xABCD, "0xABCD", "0xABCD"), layout);
    }
}
