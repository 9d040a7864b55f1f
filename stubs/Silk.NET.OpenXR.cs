// Stand-in for the Silk.NET.OpenXR binding: the types the engine uses, laid out as in openxr.h, and its
// functions, each resolved once through the native context.
using Silk.NET.Core.Contexts;

namespace Silk.NET.OpenXR;

/// <summary>
/// Only two results are named in this stub; Silk.NET names every OpenXR result, including the
/// negative error codes.
/// </summary>
public enum Result { Success = 0, EventUnavailable = 4 }

public enum StructureType
{
    TypeSessionCreateInfo = 8, TypeSwapchainCreateInfo = 9, TypeSessionBeginInfo = 10, TypeFrameEndInfo = 12,
    TypeEventDataBuffer = 16, TypeEventDataSessionStateChanged = 18, TypeFrameWaitInfo = 33, TypeCompositionLayerQuad = 36,
    TypeReferenceSpaceCreateInfo = 37, TypeFrameState = 44, TypeFrameBeginInfo = 46,
    TypeSwapchainImageAcquireInfo = 55, TypeSwapchainImageWaitInfo = 56, TypeSwapchainImageReleaseInfo = 57,
}

/// <summary>
/// LossPending and Exiting are missing in this stub, unlike OpenXR's XrSessionState, so those
/// states arrive as unnamed values.
/// </summary>
public enum SessionState { Unknown, Idle, Ready, Synchronized, Visible, Focused, Stopping }
public enum ReferenceSpaceType { Local = 2 }
public enum ViewConfigurationType { PrimaryStereo = 2 }
public enum EnvironmentBlendMode { Opaque = 1 }

public readonly record struct Instance(ulong Handle);
public readonly record struct Session(ulong Handle);
public readonly record struct Swapchain(ulong Handle);
public readonly record struct Space(ulong Handle);

public struct Quaternionf { public float X, Y, Z, W; }
public struct Vector3f { public float X, Y, Z; }
public struct Posef { public Quaternionf Orientation; public Vector3f Position; }
public struct Extent2Df { public float Width, Height; }
public struct Offset2Di { public int X, Y; }
public struct Extent2Di { public int Width, Height; }
public struct Rect2Di { public Offset2Di Offset; public Extent2Di Extent; }
public struct SwapchainSubImage { public Swapchain Swapchain; public Rect2Di ImageRect; public uint ImageArrayIndex; }

public struct SessionCreateInfo { public StructureType Type; public nint Next; public ulong CreateFlags, SystemId; }
public struct SessionBeginInfo { public StructureType Type; public nint Next; public ViewConfigurationType PrimaryViewConfigurationType; }
public struct ReferenceSpaceCreateInfo { public StructureType Type; public nint Next; public ReferenceSpaceType ReferenceSpaceType; public Posef PoseInReferenceSpace; }
public unsafe struct EventDataBuffer { public StructureType Type; public nint Next; public fixed byte Varying[4000]; }
public struct EventDataSessionStateChanged { public StructureType Type; public nint Next; public Session Session; public SessionState State; public long Time; }
public struct FrameWaitInfo { public StructureType Type; public nint Next; }
public struct FrameState { public StructureType Type; public nint Next; public long PredictedDisplayTime, PredictedDisplayPeriod; public uint ShouldRender; }
public struct FrameBeginInfo { public StructureType Type; public nint Next; }
public struct CompositionLayerBaseHeader { public StructureType Type; public nint Next; public ulong LayerFlags; public Space Space; }
public struct CompositionLayerQuad
{
    public StructureType Type; public nint Next; public ulong LayerFlags; public Space Space;
    public int EyeVisibility; public SwapchainSubImage SubImage; public Posef Pose; public Extent2Df Size;
}
public unsafe struct FrameEndInfo
{
    public StructureType Type; public nint Next; public long DisplayTime;
    public EnvironmentBlendMode EnvironmentBlendMode; public uint LayerCount; public CompositionLayerBaseHeader** Layers;
}
public struct SwapchainCreateInfo
{
    public StructureType Type; public nint Next; public ulong CreateFlags, UsageFlags; public long Format;
    public uint SampleCount, Width, Height, FaceCount, ArraySize, MipCount;
}
public struct SwapchainImageAcquireInfo { public StructureType Type; public nint Next; }
public struct SwapchainImageWaitInfo { public StructureType Type; public nint Next; public long Timeout; }
public struct SwapchainImageReleaseInfo { public StructureType Type; public nint Next; }

public unsafe class XR(INativeContext context) : IDisposable
{
    private readonly Dictionary<string, nint> _functions = new();

    private nint Function(string name) =>
        _functions.TryGetValue(name, out nint function) ? function : _functions[name] = context.GetProcAddress(name);

    internal static Result Call(nint function, ulong handle, void* a = null, void* b = null) =>
        ((delegate* unmanaged<ulong, void*, void*, Result>)function)(handle, a, b);

    public Result PollEvent(Instance instance, ref EventDataBuffer eventData)
    {
        fixed (EventDataBuffer* data = &eventData)
            return Call(Function("xrPollEvent"), instance.Handle, data);
    }

    public Result CreateReferenceSpace(Session session, ReferenceSpaceCreateInfo* createInfo, ref Space space)
    {
        fixed (Space* output = &space)
            return Call(Function("xrCreateReferenceSpace"), session.Handle, createInfo, output);
    }

    public Result AcquireSwapchainImage(Swapchain swapchain, SwapchainImageAcquireInfo* acquireInfo, ref uint index)
    {
        fixed (uint* output = &index)
            return Call(Function("xrAcquireSwapchainImage"), swapchain.Handle, acquireInfo, output);
    }

    public Result BeginSession(Session session, SessionBeginInfo* info) => Call(Function("xrBeginSession"), session.Handle, info);
    public Result EndSession(Session session) => Call(Function("xrEndSession"), session.Handle);
    public Result WaitFrame(Session session, FrameWaitInfo* info, FrameState* state) => Call(Function("xrWaitFrame"), session.Handle, info, state);
    public Result BeginFrame(Session session, FrameBeginInfo* info) => Call(Function("xrBeginFrame"), session.Handle, info);
    public Result EndFrame(Session session, FrameEndInfo* info) => Call(Function("xrEndFrame"), session.Handle, info);
    public Result WaitSwapchainImage(Swapchain swapchain, SwapchainImageWaitInfo* info) => Call(Function("xrWaitSwapchainImage"), swapchain.Handle, info);
    public Result ReleaseSwapchainImage(Swapchain swapchain, SwapchainImageReleaseInfo* info) => Call(Function("xrReleaseSwapchainImage"), swapchain.Handle, info);
    public Result DestroySession(Session session) => Call(Function("xrDestroySession"), session.Handle);
    public Result DestroyInstance(Instance instance) => Call(Function("xrDestroyInstance"), instance.Handle);

    public void Dispose() => context.Dispose();
}
