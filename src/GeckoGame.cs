/*
 * Runs the engine's main loop on top of FNA's Game. The constructor sets up logging, optional
 * OpenXR, the graphics device manager, the root drawable, the GUI and the dependency container.
 * LoadContent then builds the renderer, the texture loader and the white pixel. Run drives each
 * frame: XR polling, input events, Update (on its own thread in multithreaded mode) and Draw. The
 * scene is drawn once to the window, and once more into the headset swapchain while an XRManager
 * is live. Native FNA3D and SDL log output is routed into the Logger, and the first driver line
 * seen fills GraphicsBackendInUse.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;
using System.Threading;
using GeckoEngine.Configuration;
using SDL3;
using NotEnoughLogs.Behaviour;
using GeckoEngine.Drawables;
using GeckoEngine.Dependencies;
using GeckoEngine.Dependencies.Containers;
using GeckoEngine.Graphics.Rendering;
using GeckoEngine.Gui;
using GeckoEngine.Graphics.Textures;
using GeckoEngine.Helpers;
using GeckoEngine.OpenXR;
using Microsoft.Xna.Framework.Graphics;
using NotEnoughLogs;
using Color = System.Drawing.Color;
using LoggingBehaviour = NotEnoughLogs.Behaviour.LoggingBehaviour;
using Exception = System.Exception;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace GeckoEngine;

public class GeckoGame : Game, IStoresDependencyContainer
{
    /// <summary>
    /// Set in the constructor and cleared in Dispose; the static SDL log callback reaches the game
    /// only through it.
    /// </summary>
    private static GeckoGame Instance;
    public string GraphicsBackendInUse;
    protected GraphicsDeviceManager Graphics { get; private set; }
    private IRenderer _renderer;

    public readonly Logger Logger;
    public ImGuiManager Gui { get; private set; }

    public RootDrawable Root { get; private set; }
    public IDependencyContainer Dependencies { get; }
    public IStoresDependencyContainer ParentDependencyContainer => null;

    protected StartupManager Startup;
    public GameTime GameTime { get; private set; } = new();
    public readonly Scheduler Scheduler = new();
    public readonly Scheduler GraphicsScheduler = new();

    /// <summary>
    /// Subclasses override this; XRManager passes these names and versions to SDL when it requests
    /// an OpenXR instance.
    /// </summary>
    public virtual AppMetadata Metadata { get; } = new() {
        AppName = "GeckoEngine Application",
        AppIdentifier = "xyz.ralrarex.geckoengine",
        AppVersion = 1,
        EngineName = "GeckoEngine",
        EngineVersion = 1,
    };

    public XnaTexture WhitePixel { get; private set; } = null;

    /// <summary>
    /// Fixed at construction from the config; it decides whether Update runs on _updateThread or
    /// inline in Run's loop.
    /// </summary>
    private readonly bool _multiThreaded;
    private Thread _updateThread;

    private XRManager _xrManager;
    /// <summary>
    /// Only assignments through the setter are logged, so the initial Off is never logged.
    /// </summary>
    public XRManagerStatus XRStatus {
        get;
        private set {
            Logger?.LogDebug(GeckoCategory.OpenXR, $"XR Status updated to {value}");
            field = value;
        }
    } = XRManagerStatus.Off;

    public GeckoGame(GeckoEngineConfig config)
    {
        Instance = this;
        _multiThreaded = config.UseMultithreading;

        Logger = new Logger(new LoggerConfiguration {
            MaxLevel = LogLevel.Trace,
            Behaviour = new DirectLoggingBehaviour()
        });

        // The console is allocated before the first log line, so startup output appears in it.
        if (OperatingSystem.IsWindows() && config.ShowLog)
            WindowsConsoleHelper.AllocateConsole();

        Logger.LogInfo(GeckoCategory.Startup, "Starting GeckoEngine...");

        // Hooked before the device exists, so the driver-selection lines from FNA3D and SDL are
        // captured.
        SetupNativeLogging();

        Logger.LogDebug(GeckoCategory.Startup, "Vector<T> Supports Hardware SIMD: {0}",
            System.Numerics.Vector.IsHardwareAccelerated);

        if (_multiThreaded)
            Logger.LogWarning(GeckoCategory.Startup, "STARTING IN EXPERIMENTAL MULTITHREADED MODE!");

        Startup = new StartupManager(Logger);

        // The manager is created before graphics because it sets the SDL properties that device
        // creation reads.
        if (config.UseOpenXR)
        {
            Startup.Step("Initializing OpenXR");
            XRStatus = XRManagerStatus.Idle;
            _xrManager = new XRManager(this);
        }

        Startup.Step("Initializing graphics");
        // ReSharper disable once StringLiteralTypo
        SDL.SDL_SetHint("SDL_WINDOWS_DPI_AWARENESS", "permonitorv2");

        // A manager already registered as a service is reused; otherwise a new one is created.
        Graphics = (GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))
                     ?? new GraphicsDeviceManager(this);
        Graphics.GraphicsProfile = GraphicsProfile.HiDef;

        Startup.Step("Initializing root drawable");
        Root = new RootDrawable(this);

        Gui = new ImGuiManager(this);

        Startup.Step("Initializing dependencies");
        Dependencies = new DependencyContainer(this);

        Dependencies.Add(this);
        // Default colour in the container; DrawableTestScene reads it from there.
        Dependencies.Add(new ColourProvider(Color.Fuchsia));

        Startup.Step("Registering for events");
        Window.ClientSizeChanged += OnResize;
    }

    private unsafe void SetupNativeLogging()
    {
        FNALoggerEXT.LogInfo = s => {
            // Only the first matching line sets the backend; for example, "FNA3D Driver: SDLGPU"
            // yields "SDLGPU".
            if (GraphicsBackendInUse == null && s.StartsWith("FNA3D Driver: "))
                GraphicsBackendInUse = s["FNA3D Driver: ".Length..];
            Logger.LogInfo(GeckoCategory.FNA3D, s);
        };

        FNALoggerEXT.LogWarn = s => { Logger.LogWarning(GeckoCategory.FNA3D, s); };
        SDL.SDL_SetLogOutputFunction(SDLLogOutput, 0);
        FNALoggerEXT.ErrorFirstChanceHandle = FNA3DErrorFirstChanceHandle;
    }

    private static unsafe void SDLLogOutput(nint userdata,
        int category,
        SDL.SDL_LogPriority priority,
        byte* message)
    {
        // SDL can still call this after Dispose has cleared Instance, and such messages are
        // dropped.
        if (Instance == null)
            return;

        string msg = Marshal.PtrToStringUTF8((nint)message);
        if (string.IsNullOrEmpty(msg))
            return;

        if (Instance.GraphicsBackendInUse == null && msg.StartsWith("SDL_GPU Driver: "))
            Instance.GraphicsBackendInUse = msg["SDL_GPU Driver: ".Length..];

        Instance.Logger.LogDebug(GeckoCategory.SDL, msg);
    }

    private bool FNA3DErrorFirstChanceHandle(string msg)
    {
        Logger.LogError(GeckoCategory.FNA3D, msg);
        // Only this exact message with XR enabled returns true (handled). The manager's Dispose
        // turns SDL's XR flag off, so a retried device creation goes ahead without OpenXR; any
        // other error returns false.
        if (_xrManager != null && msg == "Failed to create SDLGPU device: SDL_HINT_GPU_DRIVER vulkan unsupported!")
        {
            // Handle retrying without OpenXR
            Logger.LogWarning(GeckoCategory.FNA3D, "Failed to initialize vulkan with OpenXR, will try again without...");
            XRStatus = XRManagerStatus.Failed;
            _xrManager.Dispose();
            _xrManager = null;
            return true;
        }
        return false;
    }

    protected override void LoadContent()
    {
        base.LoadContent();

        Startup?.Step("Initializing renderer");

        _renderer = new XnaRenderer(this, Graphics);

        // Any loader already registered is removed first, so the container holds a single loader
        // bound to the renderer just built.
        if (Dependencies.Contains<TextureLoader>())
            Dependencies.Remove<TextureLoader>();
        Dependencies.Add(new TextureLoader(_renderer));
        CreateWhitePixel();
    }

    protected override void UnloadContent()
    {
        WhitePixel?.TextureXna?.Dispose();

        base.UnloadContent();
    }

    protected virtual void CreateWhitePixel()
    {
        Startup?.Step("Creating whitePixel texture");

        // Four bytes make one RGBA pixel of opaque white.
        ReadOnlySpan<byte> whitePixelBytes = [0xFF, 0xFF, 0xFF, 0xFF];
        XnaTexture tex = XnaTexture.FromRawBytes(GraphicsDevice, whitePixelBytes, 1, 1);
        // The texture is disposed in UnloadContent rather than by the wrapper's finalizer.
        GC.SuppressFinalize(tex);

        // On a repeat load, the existing wrapper keeps its identity and only its texture is
        // swapped, so references held elsewhere see the new one.
        if (WhitePixel != null)
            WhitePixel.TextureXna = tex.TextureXna;
        else
            WhitePixel = tex;
    }

    public override void Run()
    {
        AssertNotDisposed();
        EnsureInitializedGEXT();
        InitializeXR();

        BeginRun();
        BeforeLoop();
        AdvanceElapsedTime();

        if (_multiThreaded)
        {
            // The first tick runs here on the main thread, so Startup is finished and nulled
            // before the update thread starts.
            Update(gameTime);
            Startup?.Step("Initializing Update thread");
            _updateThread = new Thread(RunUpdate)
            {
                Name = "GeckoEngine Update Thread"
            };
            _updateThread.Start();
        }

        while (RunApplication)
        {
            // XR events and frame pacing come first. BeginFrame may call SuppressDraw when the
            // headset should not render, and ConsumeSuppressedDrawGEXT below then skips both
            // draws.
            _xrManager?.PollEvents();
            _xrManager?.BeginFrame();

            // In multithreaded mode, the update thread advances time itself.
            if (!_multiThreaded)
                AdvanceElapsedTime();

            PollEventsGEXT();

            if (!_multiThreaded)
                Update(gameTime);

            if (!ConsumeSuppressedDrawGEXT() && BeginDraw())
            {
                Draw(gameTime);
                EndDraw();

                // In the second pass, XRManager.BeginDraw has set the acquired swapchain image as
                // the render target, so the same scene and GUI are drawn into it.
                if (_xrManager != null)
                {
                    _xrManager.BeginDraw();
                    if (BeginDraw())
                    {
                        Draw(gameTime);
                        EndDraw();
                    }
                    _xrManager.EndDraw();
                }
            }

            // Runs even when drawing was skipped; in that case no image was acquired and the frame
            // ends with zero layers.
            _xrManager?.EndFrame();
        }

        // Teardown disposes what a running update uses.
        _updateThread?.Join();
        EndRun();
        AfterLoop();
    }

    // The session needs the device; a manager that cannot start one is dropped, as on device failure.
    private void InitializeXR()
    {
        if (_xrManager == null)
            return;

        // Initialize returning false maps to Failed; any exception it throws propagates out of
        // Run.
        XRStatus = _xrManager.Initialize() ? XRManagerStatus.Running : XRManagerStatus.Failed;
        if (XRStatus == XRManagerStatus.Running)
            return;

        _xrManager.Dispose();
        _xrManager = null;
    }

    private void RunUpdate()
    {
        try
        {
            while (RunApplication)
            {
                AdvanceElapsedTime();
                Update(gameTime);
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the whole application: Run's loop stops, and the main thread
            // joins this one.
            Logger.LogCritical(GeckoCategory.Update, $"Critical exception in update thread: {ex}");
            RunApplication = false;
        }
    }

    protected override void Update(GameTime gameTime)
    {
        // Startup logs only up to the first tick; it is then disposed and nulled, so later ticks
        // skip it.
        Startup?.Step("Reached first tick");
        Startup?.Dispose();
        Startup = null;

        // Stored for EndDraw, which passes it to the GUI.
        GameTime = gameTime;
        Scheduler.Update();
        Root.Update();
        Gui.Update(gameTime);
        base.Update(gameTime);
    }

    protected override bool BeginDraw()
    {
        // The screen is cleared to black only when the frame can be drawn, but the blend state is
        // set either way.
        bool beginDraw = base.BeginDraw();
        if (beginDraw)
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

        GraphicsDevice.BlendState = BlendState.NonPremultiplied;

        return beginDraw;
    }

    protected override void Draw(GameTime gameTime)
    {
        // Queued graphics work runs on the drawing thread before the root draws.
        GraphicsScheduler.Update();
        Root.Draw(_renderer);
        base.Draw(gameTime);
    }

    protected override void EndDraw()
    {
        // The GUI draws after the scene, so it lies on top; in XR frames it is drawn a second time
        // into the swapchain image.
        Gui.Draw(GameTime);
        base.EndDraw();
    }

    private void OnResize(object sender, EventArgs eventArgs)
    {
        Rectangle newSize = Window.ClientBounds;
        Logger.LogDebug(GeckoCategory.Window, $"Window size changed to {newSize}");
        // The back buffer follows the window's client size.
        Graphics.PreferredBackBufferWidth = newSize.Width;
        Graphics.PreferredBackBufferHeight = newSize.Height;
        Graphics.ApplyChanges();
    }

    protected override void OnExiting(object sender, EventArgs args)
    {
        // XR is torn down while the graphics device still exists, because its Dispose destroys the
        // swapchain through that device.
        _xrManager?.Dispose();
        base.OnExiting(sender, args);
        Dispose();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Everything past this point is released only on an explicit dispose.
        if (!disposing) return;

        Gui?.Dispose();
        Logger.Dispose();

        // Cleared last, so the SDL callback stops forwarding to the disposed logger.
        Instance = null;
    }
}
