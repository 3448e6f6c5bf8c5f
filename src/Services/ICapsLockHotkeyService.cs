namespace CursorLang.Core.Services;

public interface ICapsLockHotkeyService
{
    /// <summary>CapsLock was pressed and released before the hold delay.</summary>
    event EventHandler? Tapped;

    /// <summary>CapsLock has been held past the hold delay.</summary>
    event EventHandler? HoldStarted;

    /// <summary>CapsLock was released after a hold.</summary>
    event EventHandler? HoldEnded;

    void Start();

    void Stop();
}
