namespace CursorLang.Core.Services;

/// <summary>One language the settings window offers: its code and its name in that language.</summary>
public sealed record LanguageOption(string Code, string Name);
