/*
 * Event data: the new layout and what caused its change.
 */
namespace CursorLang.Core.Models;

public sealed class LayoutChangedEventArgs(KeyboardLayout layout, LayoutChangeReason reason) : EventArgs
{
    public KeyboardLayout Layout { get; } = layout;

    public LayoutChangeReason Reason { get; } = reason;
}
