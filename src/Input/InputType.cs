/*
 * Bit flags for kinds of input, which can be combined; None is zero.
 */
namespace GeckoEngine.Input;

[Flags]
public enum InputType
{
    None = 0,
    Cursor = 1,
    Buttons = 2,
    Scroll = 4,
}
