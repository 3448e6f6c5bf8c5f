/*
 * Converts Color to and from a JSON string: Write always emits eight hex digits with alpha first,
 * and Read accepts "#" plus six or eight hex digits, or a known colour name, turning empty,
 * unknown or malformed text into black.
 */
using System.Drawing;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CursorLang.Core.Services;

/// <summary>
/// Serializes <see cref="Color"/> as <c>#AARRGGBB</c>; reads <c>#RRGGBB</c>, <c>#AARRGGBB</c>
/// or a known colour name.
/// </summary>
internal sealed class ColorJsonConverter : JsonConverter<Color>
{
    public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        if (string.IsNullOrWhiteSpace(value))
        {
            return Color.Black;
        }

        value = value.Trim();
        if (!value.StartsWith('#'))
        {
            // A named colour, for a settings file edited by hand.
            var named = Color.FromName(value);
            // Rebuilding from the ARGB value keeps the colour but drops its name.
            return named.IsKnownColor ? Color.FromArgb(named.ToArgb()) : Color.Black;
        }

        var hex = value.AsSpan(1);
        if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
        {
            return Color.Black;
        }

        // Six digits carry no alpha, so 0xFF000000 is ORed in to make it opaque: "#FF8000" becomes
        // 0xFFFF8000. Eight digits are used as given.
        return hex.Length switch
        {
            6 => Color.FromArgb((int)rgb | unchecked((int)0xFF000000)),
            8 => Color.FromArgb((int)rgb),
            _ => Color.Black,
        };
    }

    public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
    {
        writer.WriteStringValue($"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}");
    }
}
