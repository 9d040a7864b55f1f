// Stand-in for the SDL3-CS binding: the members called here, bound to the native SDL3 of ppy.SDL3-CS.
using System.Runtime.InteropServices;

namespace SDL3;

public static unsafe class SDL
{
    private const string Lib = "SDL3";

    public readonly struct SDLBool(bool value)
    {
        private readonly byte _value = value ? (byte)1 : (byte)0;
        public static implicit operator bool(SDLBool b) => b._value != 0;
        public static implicit operator SDLBool(bool b) => new(b);
    }

    /// <summary>
    /// No priorities are named in this stub, unlike SDL3, which defines them from trace to
    /// critical.
    /// </summary>
    public enum SDL_LogPriority { }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SDL_LogOutputFunction(nint userdata, int category, SDL_LogPriority priority, byte* message);

    [DllImport(Lib)] public static extern void SDL_SetLogOutputFunction(SDL_LogOutputFunction callback, nint userdata);

    // SDL owns the returned strings, so they are read, never freed.
    public static string SDL_GetError() => Marshal.PtrToStringUTF8(GetError());
    public static string SDL_GetHint(string name) => Marshal.PtrToStringUTF8(GetHint(name));
    public static string SDL_GetStringProperty(uint props, string name, string defaultValue) =>
        Marshal.PtrToStringUTF8(GetStringProperty(props, name, 0)) ?? defaultValue;

    [DllImport(Lib, EntryPoint = "SDL_GetError")] private static extern nint GetError();
    [DllImport(Lib, EntryPoint = "SDL_GetHint")] private static extern nint GetHint(string name);
    [DllImport(Lib, EntryPoint = "SDL_GetStringProperty")] private static extern nint GetStringProperty(uint props, string name, nint defaultValue);
    [DllImport(Lib)] public static extern SDLBool SDL_SetHint(string name, string value);
    [DllImport(Lib)] public static extern void SDL_Log(string message);
    [DllImport(Lib)] public static extern uint SDL_GetGlobalProperties();
    [DllImport(Lib)] public static extern SDLBool SDL_SetBooleanProperty(uint props, string name, SDLBool value);
    [DllImport(Lib)] public static extern SDLBool SDL_SetPointerProperty(uint props, string name, nint value);
    [DllImport(Lib)] public static extern SDLBool SDL_SetStringProperty(uint props, string name, string value);
    [DllImport(Lib)] public static extern SDLBool SDL_SetNumberProperty(uint props, string name, long value);
    [DllImport(Lib)] public static extern SDLBool SDL_GetBooleanProperty(uint props, string name, SDLBool defaultValue);
    [DllImport(Lib)] public static extern nint SDL_GetPointerProperty(uint props, string name, nint defaultValue);
    [DllImport(Lib)] public static extern long SDL_GetNumberProperty(uint props, string name, long defaultValue);
}
