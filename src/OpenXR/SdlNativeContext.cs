/*
 * Supplies Silk.NET's OpenXR binding with function pointers by calling the xrGetInstanceProcAddr
 * that SDL's OpenXR loader exposes, for whichever instance handle is stored in Instance.
 */
using System.Runtime.InteropServices;
using Silk.NET.Core.Contexts;
using Silk.NET.OpenXR;
using Result = Silk.NET.OpenXR.Result;

namespace GeckoEngine.OpenXR;

internal class SdlNativeContext : INativeContext
{
    /// <summary>
    /// Fetched at construction, so SDL_OpenXR_LoadLibrary must already have succeeded.
    /// </summary>
    private readonly XrCustomInterop.XRGetInstanceProcAddr _getProcAddr
        = XrCustomInterop.SDL_OpenXR_GetXrGetInstanceProcAddr();

    /// <summary>
    /// 0 is the null handle; until XRManager.Initialize sets a real one, only functions OpenXR
    /// allows without an instance resolve.
    /// </summary>
    internal ulong Instance = 0;

    public nint GetProcAddress(string proc, int? slot = null)
    {
        if (!TryGetProcAddress(proc, out nint addr, slot)) throw new Exception("Failed to find proc address for " + proc);
        return addr;
    }

    /// <summary>
    /// The slot argument is unused, and any result other than Success counts as not found.
    /// </summary>
    public bool TryGetProcAddress(string proc, out nint addr, int? slot = null)
    {
        return _getProcAddr(Instance, proc, out addr) == Result.Success;
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}

internal static partial class XrCustomInterop
{
    // XrResult xrGetInstanceProcAddr(
    //     XrInstance instance,
    //     const char* name,
    //     PFN_xrVoidFunction* function);
    // https://registry.khronos.org/OpenXR/specs/1.1/man/html/xrGetInstanceProcAddr.html
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Result XRGetInstanceProcAddr(
        ulong instance,
        [MarshalAs(UnmanagedType.LPStr)] string name,
        out nint function);

    /// <summary>
    /// A false result means SDL could not load the OpenXR loader, and SDL_GetError holds the
    /// reason.
    /// </summary>
    [DllImport("SDL3", EntryPoint = "SDL_OpenXR_LoadLibrary")]
    internal static extern SDL3.SDL.SDLBool SDL_OpenXR_LoadLibrary();

    [LibraryImport("SDL3")]
    internal static partial XRGetInstanceProcAddr SDL_OpenXR_GetXrGetInstanceProcAddr();
}
