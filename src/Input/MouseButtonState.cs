/*
 * Bit flags, one per mouse button, so that several can be held at once.
 */
namespace GeckoEngine.Input;

[Flags]
public enum MouseButtonState
{
    None = 0,
    Left = 1,
    Right = 2,
    Middle = 4,
}
