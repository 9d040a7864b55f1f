namespace GeckoEngine.Input;

/// <summary>The kinds of input a driver supports.</summary>
[Flags]
public enum InputType
{
    None = 0,
    Cursor = 1 << 0,
    Buttons = 1 << 1,
    Scroll = 1 << 2,
}
