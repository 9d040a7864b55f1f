// Stand-in for the SDL3-CS binding (namespace SDL3): the members the engine and the framework
// stand-in call, bound to the real native SDL3 that the ppy.SDL3-CS package ships.
using System.Runtime.InteropServices;

namespace SDL3;

public static unsafe partial class SDL
{
    private const string Lib = "SDL3";

    /// <summary>SDL's bool, one byte wide.</summary>
    public readonly struct SDLBool(bool value)
    {
        private readonly byte _value = value ? (byte)1 : (byte)0;
        public static implicit operator bool(SDLBool b) => b._value != 0;
        public static implicit operator SDLBool(bool b) => new(b);
    }

    public enum SDL_LogPriority
    {
        SDL_LOG_PRIORITY_INVALID,
        SDL_LOG_PRIORITY_TRACE,
        SDL_LOG_PRIORITY_VERBOSE,
        SDL_LOG_PRIORITY_DEBUG,
        SDL_LOG_PRIORITY_INFO,
        SDL_LOG_PRIORITY_WARN,
        SDL_LOG_PRIORITY_ERROR,
        SDL_LOG_PRIORITY_CRITICAL,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SDL_LogOutputFunction(nint userdata, int category, SDL_LogPriority priority, byte* message);

    // SDL keeps only the function pointer, so the delegate behind it must stay alive.
    private static SDL_LogOutputFunction _logOutput;

    public static void SDL_SetLogOutputFunction(SDL_LogOutputFunction callback, nint userdata)
    {
        _logOutput = callback;
        SetLogOutputFunction(callback, userdata);
    }

    [DllImport(Lib, EntryPoint = "SDL_SetLogOutputFunction")]
    private static extern void SetLogOutputFunction(SDL_LogOutputFunction callback, nint userdata);

    // SDL owns the returned strings, so they are read, never freed.
    public static string SDL_GetError() => Marshal.PtrToStringUTF8(GetError());
    public static string SDL_GetHint(string name) => Marshal.PtrToStringUTF8(GetHint(name));
    public static string SDL_GetStringProperty(uint props, string name, string defaultValue) =>
        Marshal.PtrToStringUTF8(GetStringProperty(props, name, 0)) ?? defaultValue;

    [LibraryImport(Lib, EntryPoint = "SDL_GetError")]
    private static partial nint GetError();

    [LibraryImport(Lib, EntryPoint = "SDL_GetHint", StringMarshalling = StringMarshalling.Utf8)]
    private static partial nint GetHint(string name);

    [LibraryImport(Lib, EntryPoint = "SDL_GetStringProperty", StringMarshalling = StringMarshalling.Utf8)]
    private static partial nint GetStringProperty(uint props, string name, nint defaultValue);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_SetHint(string name, string value);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial void SDL_Log(string message);

    [LibraryImport(Lib)]
    public static partial uint SDL_GetGlobalProperties();

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_SetBooleanProperty(uint props, string name, SDLBool value);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_SetPointerProperty(uint props, string name, nint value);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_SetStringProperty(uint props, string name, string value);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_SetNumberProperty(uint props, string name, long value);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SDLBool SDL_GetBooleanProperty(uint props, string name, SDLBool defaultValue);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial nint SDL_GetPointerProperty(uint props, string name, nint defaultValue);

    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    public static partial long SDL_GetNumberProperty(uint props, string name, long defaultValue);
}
