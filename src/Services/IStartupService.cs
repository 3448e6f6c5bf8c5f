using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

public interface IStartupService
{
    Task<StartupState> GetStateAsync();

    /// <summary>Returns the state read back after the change, which may differ from the one asked for.</summary>
    Task<StartupState> SetEnabledAsync(bool enabled);
}
