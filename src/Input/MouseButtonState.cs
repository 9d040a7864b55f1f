namespace GeckoEngine.Input;

/// <summary>The mouse buttons that are down.</summary>
[Flags]
public enum MouseButtonState
{
    None = 0,
    Left = 1 << 0,
    Right = 1 << 1,
    Middle = 1 << 2,
}
