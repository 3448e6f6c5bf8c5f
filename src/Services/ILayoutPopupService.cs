using CursorLang.Core.Models;

namespace CursorLang.Core.Services;

public interface ILayoutPopupService
{
    /// <summary>Shows the layout for the configured duration.</summary>
    void Show(KeyboardLayout layout);

    /// <summary>Shows the layout until <see cref="Hide"/> is called.</summary>
    void ShowUntilHidden(KeyboardLayout layout);

    void Hide();
}
