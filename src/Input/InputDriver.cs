/*
 * Base for input sources: each reports its type, its priority and whether it is active, and can be
 * polled. Cursor, button and scroll queries throw InputTypeNotSupportedException unless a driver
 * overrides them.
 */
using System.Numerics;

namespace GeckoEngine.Input;

public abstract class InputDriver : IDisposable
{
    public abstract InputType Type { get; }
    /// <summary>
    /// Defaults to 0; sbyte allows values from -128 to 127.
    /// </summary>
    public virtual sbyte Priority => 0;

    public abstract bool IsActive { get; }

    public virtual bool Initialize() => true;
    public virtual void Poll() { }

    public virtual Vector2 CursorPosition =>
        throw new InputTypeNotSupportedException();

    public virtual MouseButtonState ButtonState =>
        throw new InputTypeNotSupportedException();

    public virtual float ScrollDelta =>
        throw new InputTypeNotSupportedException();

    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}

public class InputTypeNotSupportedException() : Exception("This input handler does not support this input type.");
