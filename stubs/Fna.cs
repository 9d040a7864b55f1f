// Stand-in for FNA (Microsoft.Xna.Framework) with the fork's loop pieces (GEXT): no window or pixels;
// draws are recorded, and the window closes after FNA_STANDIN_FRAMES frames, printing the last one.
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework;

public readonly record struct Color(byte R, byte G, byte B, byte A)
{
    public static Color Black => new(0, 0, 0, 255);
}

public record struct Rectangle(int X, int Y, int Width, int Height);
public record struct Vector2(float X, float Y);
public record GameTime(TimeSpan TotalGameTime = default, TimeSpan ElapsedGameTime = default);
public interface IGraphicsDeviceManager { void CreateDevice(); }

public static class FNALoggerEXT
{
    public static Action<string> LogInfo, LogWarn;
    public static Func<string, bool> ErrorFirstChanceHandle;
}

public class GameWindow
{
    private readonly int _frameLimit = int.TryParse(Environment.GetEnvironmentVariable("FNA_STANDIN_FRAMES"), out int n) ? n : 0;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan _nextTick;
    private int _frames;
    private Rectangle? _pendingSize;

    public Rectangle ClientBounds { get; private set; } = new(0, 0, 800, 480);
    public event EventHandler<EventArgs> ClientSizeChanged;

    // As a user would: the game hears of it when it polls events.
    public void Resize(int width, int height) => _pendingSize = new Rectangle(0, 0, width, height);

    internal void PollEvents()
    {
        if (_pendingSize is not { } size) return;
        (ClientBounds, _pendingSize) = (size, null);
        ClientSizeChanged?.Invoke(this, EventArgs.Empty);
    }

    // Waits for a 60 Hz tick; true when the window has closed.
    internal bool Present(IReadOnlyList<DrawCall> draws)
    {
        TimeSpan wait = _nextTick - _clock.Elapsed;
        if (wait > TimeSpan.Zero) Thread.Sleep(wait);
        _nextTick = _clock.Elapsed + TimeSpan.FromSeconds(1 / 60.0);
        if (++_frames != _frameLimit) return false;
        Console.WriteLine($"Window closed after {_frames} frames; its last frame showed:\n{string.Join('\n', draws)}");
        return true;
    }
}

public class Game : IDisposable
{
    private readonly Stopwatch _clock = new();
    private bool _initialized, _suppressDraw, _disposed;

    protected GameTime gameTime = new();
    protected bool RunApplication { get; set; }
    public System.ComponentModel.Design.ServiceContainer Services { get; } = new();
    public GameWindow Window { get; } = new();
    /// <summary>
    /// With no manager registered this gives null in this stub, where FNA throws
    /// InvalidOperationException.
    /// </summary>
    public GraphicsDevice GraphicsDevice => (Services.GetService(typeof(IGraphicsDeviceManager)) as GraphicsDeviceManager)?.GraphicsDevice;

    /// <summary>
    /// Run throws NotSupportedException in this stub, unlike FNA, whose Game.Run runs the game loop
    /// until exit.
    /// </summary>
    public virtual void Run() => throw new NotSupportedException();
    public void SuppressDraw() => _suppressDraw = true;
    protected void AssertNotDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);
    protected void AfterLoop() => OnExiting(this, EventArgs.Empty);
    protected void PollEventsGEXT() => Window.PollEvents();

    protected void EnsureInitializedGEXT()
    {
        if (_initialized) return;
        ((IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
        Initialize();
        _initialized = true;
    }

    protected void BeforeLoop()
    {
        RunApplication = true;
        _clock.Start();
    }

    protected void AdvanceElapsedTime()
    {
        TimeSpan now = _clock.Elapsed;
        gameTime = new GameTime(now, now - gameTime.TotalGameTime);
    }

    protected bool ConsumeSuppressedDrawGEXT()
    {
        bool suppressed = _suppressDraw;
        _suppressDraw = false;
        return suppressed;
    }

    protected virtual void Initialize() => LoadContent();
    protected virtual void LoadContent() { }
    protected virtual void UnloadContent() { }
    protected virtual void BeginRun() { }
    protected virtual void EndRun() { }
    protected virtual void Update(GameTime gameTime) { }
    protected virtual void Draw(GameTime gameTime) { }
    protected virtual bool BeginDraw() => GraphicsDevice != null;
    protected virtual void OnExiting(object sender, EventArgs args) { }

    // A pass into a render target (the headset's) is not shown.
    protected virtual void EndDraw()
    {
        if (GraphicsDevice.RenderTarget == null && Window.Present(GraphicsDevice.Draws))
            RunApplication = false;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed || !disposing) return;
        _disposed = true;
        UnloadContent();
    }
}

public class GraphicsDeviceManager : IGraphicsDeviceManager
{
    /// <summary>
    /// Registers only as IGraphicsDeviceManager in this stub; FNA's constructor also registers the
    /// manager as IGraphicsDeviceService.
    /// </summary>
    public GraphicsDeviceManager(Game game) => game.Services.AddService(typeof(IGraphicsDeviceManager), this);

    public GraphicsProfile GraphicsProfile { get; set; }
    public int PreferredBackBufferWidth { get; set; } = 800;
    public int PreferredBackBufferHeight { get; set; } = 480;
    public GraphicsDevice GraphicsDevice { get; private set; }

    public void CreateDevice() => GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
    /// <summary>
    /// Only resets the back buffer size and viewport in this stub; FNA's ApplyChanges also applies
    /// settings such as full screen and vsync.
    /// </summary>
    public void ApplyChanges() => GraphicsDevice?.ResetBackBuffer(PreferredBackBufferWidth, PreferredBackBufferHeight);
}
