/*
 * Picks where the popup goes: cursor, caret, or fixed position.
 */
namespace CursorLang.Core.Models;

public enum PopupPlacementMode
{
    AtCursor,
    AtCaret,
    FixedPoint,
}
