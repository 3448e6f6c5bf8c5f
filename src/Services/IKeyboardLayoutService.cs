using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

/// <summary>
/// Disposable because its poll timer belongs to the thread that started it and must be released there.
/// </summary>
public interface IKeyboardLayoutService : IDisposable
{
    event EventHandler<LayoutChangedEventArgs>? LayoutChanged;

    KeyboardLayout Current { get; }

    void Start();

    void Stop();

    /// <summary>Asks the foreground window for its next layout; the change arrives as LayoutChanged.</summary>
    void SwitchToNext();
}
