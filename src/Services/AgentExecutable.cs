namespace CursorLang.Core.Services;

/// <summary>
/// The executables installed beside this assembly.
/// </summary>
internal static class AgentExecutable
{
    internal const string AgentFileName = "CursorLang.exe";
    internal const string SettingsFileName = "CursorLang.Settings.exe";

    /// <summary>The full path of the agent, or <c>null</c> when it is not installed.</summary>
    internal static string? AgentPath => Beside(AgentFileName);

    /// <summary>The full path of the settings app, or <c>null</c> when it is not installed.</summary>
    internal static string? SettingsPath => Beside(SettingsFileName);

    private static string? Beside(string fileName)
    {
        var path = Path.Combine(AppContext.BaseDirectory, fileName);
        // Returns null rather than a path that does not exist, so callers test for null before
        // launching.
        return File.Exists(path) ? path : null;
    }
}
