/*
 * Connects FNA's graphics device to an OpenXR headset through SDL. The constructor sets SDL global
 * properties so that creating the GPU device also creates an OpenXR instance, with its instance
 * and system IDs written into two unmanaged 8-byte buffers. Once the device exists, Initialize
 * reads those IDs and builds the session, the swapchain render targets and a local reference
 * space. Each frame, GeckoGame calls PollEvents and BeginFrame, may wrap a draw in BeginDraw and
 * EndDraw, then calls EndFrame, which submits the drawn image as one quad layer. Dispose clears
 * the XR request and releases the OpenXR objects and buffers.
 */
using System.Runtime.InteropServices;
using SDL3;
using Silk.NET.OpenXR;
using static GeckoEngine.OpenXR.XrCustomInterop;
// ReSharper disable EntityNameCapturedOnly.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace GeckoEngine.OpenXR;

public class XRManager : IDisposable
{
#pragma warning disable CS0414
    private readonly GeckoGame _game;
    private readonly SdlNativeContext _nativeContext;
    private readonly XR _xr;

    private Instance _instance;
    private Session _session;

    private Swapchain _swapchain;
    private Microsoft.Xna.Framework.Graphics.RenderTarget2D[] _textures;
    private nint _swapchainHandle;

    private Space _space;

    private readonly nint _instancePtr;
    private readonly nint _systemIdPtr;

    public XRManager(GeckoGame game)
    {
        _game = game;
        // Throws when SDL cannot load the OpenXR loader; since the GeckoGame constructor creates
        // this manager, the exception reaches that constructor.
        if (!SDL_OpenXR_LoadLibrary())
            throw new Exception($"Failed to load OpenXR library: {SDL.SDL_GetError()}");
        _xr = new XR(_nativeContext = new SdlNativeContext());

        // SDL writes the instance and system IDs here during device creation; both start at zero
        // so Initialize can tell whether SDL wrote them.
        _instancePtr = Marshal.AllocHGlobal(8);
        _systemIdPtr = Marshal.AllocHGlobal(8);

        unsafe
        {
            *(long*)_instancePtr = 0;
            *(long*)_systemIdPtr = 0;
        }

        // These properties must be in place before the graphics device is created, because device
        // creation reads them.
        uint propertyID = SDL.SDL_GetGlobalProperties();
        SDL.SDL_SetBooleanProperty(propertyID, "SDL.gpu.device.create.xr.enable", true);
        SDL.SDL_SetPointerProperty(propertyID, "SDL.gpu.device.create.xr.instance_out", _instancePtr);
        SDL.SDL_SetPointerProperty(propertyID, "SDL.gpu.device.create.xr.system_id_out", _systemIdPtr);

        AppMetadata metadata = game.Metadata;
        SDL.SDL_SetStringProperty(propertyID, "SDL.gpu.device.create.xr.application.name", metadata.AppName);
        SDL.SDL_SetNumberProperty(propertyID, "SDL.gpu.device.create.xr.application.version", metadata.AppVersion);
        SDL.SDL_SetStringProperty(propertyID, "SDL.gpu.device.create.xr.engine.name", metadata.EngineName);
        SDL.SDL_SetNumberProperty(propertyID, "SDL.gpu.device.create.xr.engine.version", metadata.EngineVersion);
    }

    /// <summary>
    /// Holds the last state reported by PollEvents. _running is true from BeginSession until a
    /// Stopping event, and it gates BeginFrame and EndFrame.
    /// </summary>
    private SessionState _sessionState = SessionState.Idle;
    private bool _running = false;
    /// <summary>
    /// OpenXR output structs need their type set before the call fills them.
    /// </summary>
    private FrameState _frameState = new()
    {
        Type = StructureType.TypeFrameState
    };
    /// <summary>
    /// uint.MaxValue means no swapchain image has been acquired this frame.
    /// </summary>
    private uint _swapchainIndex = uint.MaxValue;

    private static void ThrowIfFailure(Result result)
    {
        if (result != Result.Success)
            throw new Exception($"OpenXR call failed: {result}");
    }

    public unsafe bool Initialize()
    {
        ulong instance = (ulong)Marshal.ReadInt64(_instancePtr);
        ulong systemId = (ulong)Marshal.ReadInt64(_systemIdPtr);

        // This is the only false return; failures to create the session, swapchain or space throw
        // instead.
        if (instance == 0 || systemId == 0)
        {
            _game.Logger.LogWarning(GeckoCategory.OpenXR, "OpenXR handle was not populated");
            return false;
        }

        _instance = new Instance(instance);
        // From here on, the native context resolves functions against this instance.
        _nativeContext.Instance = instance;

        Session? session = _game.GraphicsDevice.CreateXrSession(new SessionCreateInfo
        {
            CreateFlags = 0,
            SystemId = systemId,
            Type = StructureType.TypeSessionCreateInfo,
        });

        if (session == null)
            throw new Exception("Failed to create XR session");
        _session = session.Value;

        // Sized to the viewport at this moment: for example, 1280×720 gives 1280×720 render
        // targets, and EndFrame takes the quad's aspect ratio from them.
        Swapchain? swapchain = _game.GraphicsDevice.CreateXrSwapchain(session.Value,
            _game.GraphicsDevice.Viewport.Width,
            _game.GraphicsDevice.Viewport.Height,
            out Microsoft.Xna.Framework.Graphics.RenderTarget2D[] textures,
            out nint swapchainHandle
        );
        if (swapchain == null)
            throw new Exception("Failed to create XR swapchain");
        _swapchain = swapchain.Value;
        _textures = textures;
        _swapchainHandle = swapchainHandle;

        // Identity pose (W = 1) at the origin of a Local space.
        ReferenceSpaceCreateInfo referenceSpace = new()
        {
            Type = StructureType.TypeReferenceSpaceCreateInfo,
            ReferenceSpaceType = ReferenceSpaceType.Local,
            PoseInReferenceSpace = new Posef
            {
                Orientation = new Quaternionf
                {
                    W = 1
                },
            },
        };
        ThrowIfFailure(_xr.CreateReferenceSpace(_session, &referenceSpace, ref _space));

        return true;
    }

    public unsafe void PollEvents()
    {
        EventDataBuffer eventBuffer = new();
        // Drains the whole event queue each frame, stopping at EventUnavailable.
        while (true)
        {
            // Each event overwrites the type, so it is set before every poll.
            eventBuffer.Type = StructureType.TypeEventDataBuffer;
            Result result = _xr.PollEvent(_instance, ref eventBuffer);
            if (result == Result.EventUnavailable)
                return;

            // OpenXR error codes are negative; any other non-negative code falls through to the
            // switch.
            if (result < 0)
                throw new Exception($"Unexpected result during XR update: {result}");

            switch (eventBuffer.Type)
            {
                case StructureType.TypeEventDataSessionStateChanged:
                {
                    // The buffer is large enough for any event, so it is read in place as the
                    // typed event.
                    EventDataSessionStateChanged* e = (EventDataSessionStateChanged*)&eventBuffer;
                    _game.Logger.LogInfo(GeckoCategory.OpenXR, $"Session state changed to {e->State}");
                    _sessionState = e->State;
                    // Ready starts the session so frames can begin.
                    if (e->State == SessionState.Ready)
                        BeginSession();
                    // A stopping session must end; Ready begins it again.
                    else if (e->State == SessionState.Stopping)
                    {
                        _running = false;
                        ThrowIfFailure(_xr.EndSession(_session));
                    }

                    break;
                }
                default:
                    break;
            }
        }
    }

    private unsafe void BeginSession()
    {
        SessionBeginInfo beginInfo = new()
        {
            Type = StructureType.TypeSessionBeginInfo,
            PrimaryViewConfigurationType = ViewConfigurationType.PrimaryStereo,
        };
        // The session begins with the primary stereo view configuration.
        Result result = _xr.BeginSession(_session, &beginInfo);
        if (result != Result.Success)
            throw new Exception($"Failed to begin session: {result}");

        _running = true;
    }

    public unsafe void BeginFrame()
    {
        // Nothing is waited on or begun outside a running session, and EndFrame returns in the
        // same case, which keeps the calls paired.
        if (!_running)
            return;

        FrameWaitInfo frameWaitInfo = new()
        {
            Type = StructureType.TypeFrameWaitInfo,
        };
        // fixed pins the field, which lives in this heap object, while WaitFrame writes the
        // predicted display time and ShouldRender into it; WaitFrame also paces the loop to the
        // headset.
        fixed (FrameState* stateOutput = &_frameState)
            ThrowIfFailure(_xr.WaitFrame(_session, &frameWaitInfo, stateOutput));

        FrameBeginInfo frameBeginInfo = new()
        {
            Type = StructureType.TypeFrameBeginInfo
        };
        ThrowIfFailure(_xr.BeginFrame(_session, &frameBeginInfo));

        // Check if the headset is drawable
        if (_frameState.ShouldRender == 0)
            _game.SuppressDraw();
    }

    public unsafe void BeginDraw()
    {
        SwapchainImageAcquireInfo acquireInfo = new()
        {
            Type = StructureType.TypeSwapchainImageAcquireInfo
        };
        // The returned index selects which of _textures to draw into.
        ThrowIfFailure(_xr.AcquireSwapchainImage(_swapchain, &acquireInfo, ref _swapchainIndex));
        // Waits, with no practical time limit, until the runtime allows writing to the image.
        SwapchainImageWaitInfo waitInfo = new()
        {
            Type = StructureType.TypeSwapchainImageWaitInfo,
            Timeout = long.MaxValue,
        };
        ThrowIfFailure(_xr.WaitSwapchainImage(_swapchain, &waitInfo));

        // GeckoGame's next Draw renders into this image.
        _game.GraphicsDevice.SetRenderTarget(_textures[_swapchainIndex]);
    }

    public unsafe void EndDraw()
    {
        SwapchainImageReleaseInfo releaseInfo = new()
        {
            Type = StructureType.TypeSwapchainImageReleaseInfo,
        };
        // Release leaves _swapchainIndex set, and EndFrame reads that as proof an image was drawn.
        ThrowIfFailure(_xr.ReleaseSwapchainImage(_swapchain, &releaseInfo));

        // Restores the back buffer so later draws go to the window.
        _game.GraphicsDevice.SetRenderTarget(null);
    }

    public unsafe void EndFrame()
    {
        if (!_running)
            return;

        // A layer shows the swapchain image only when one was drawn and released this frame.
        bool drawn = _swapchainIndex != uint.MaxValue;
        _swapchainIndex = uint.MaxValue;
        // For example, 1280×720 textures give a quad 1.78 m wide by 1 m high (1280 / 720 ≈ 1.78).
        Extent2Di extent = new() { Width = _textures[0].Width, Height = _textures[0].Height };
        CompositionLayerQuad layer = new()
        {
            Type = StructureType.TypeCompositionLayerQuad,
            Space = _space,
            SubImage = new SwapchainSubImage { Swapchain = _swapchain, ImageRect = new Rect2Di { Extent = extent } },
            // A metre in front of the viewer, a metre high.
            Pose = new Posef { Orientation = new Quaternionf { W = 1 }, Position = new Vector3f { Z = -1 } },
            Size = new Extent2Df { Width = (float)extent.Width / extent.Height, Height = 1 },
        };
        // FrameEndInfo takes an array of layer-header pointers; here that array is a single
        // pointer to the one quad.
        CompositionLayerBaseHeader* layers = (CompositionLayerBaseHeader*)&layer;
        // The display time is the one WaitFrame predicted for this frame, and a zero LayerCount
        // submits an empty frame.
        FrameEndInfo endInfo = new()
        {
            Type = StructureType.TypeFrameEndInfo,
            DisplayTime = _frameState.PredictedDisplayTime,
            EnvironmentBlendMode = EnvironmentBlendMode.Opaque,
            LayerCount = drawn ? 1u : 0u,
            Layers = &layers,
        };
        ThrowIfFailure(_xr.EndFrame(_session, &endInfo));
    }

    public void Dispose()
    {
        // With XR turned off, any later device creation no longer requests an OpenXR instance,
        // which the retry in GeckoGame depends on.
        uint propertyID = SDL.SDL_GetGlobalProperties();
        SDL.SDL_SetBooleanProperty(propertyID, "SDL.gpu.device.create.xr.enable", false);

        // Dispose can run before Initialize, for example from the device-failure path, while the
        // handles are still default. Failures are swallowed so the buffers below are still freed.
        try
        {
            // The swapchain, session and instance are destroyed in that order, each before the
            // object that created it.
            _game.GraphicsDevice?.DestroyXrSwapchain(_swapchain, _swapchainHandle);
            _xr.DestroySession(_session);
            _xr.DestroyInstance(_instance);

            _xr.Dispose();
        }
        catch(Exception)
        {
            // ignored
        }

        Marshal.FreeHGlobal(_instancePtr);
        Marshal.FreeHGlobal(_systemIdPtr);

        GC.SuppressFinalize(this);
    }
}
