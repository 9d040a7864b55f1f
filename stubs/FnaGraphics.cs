// Stand-in for FNA's graphics with the fork's OpenXR calls: no pixels, but each target (back buffer or
// render target) keeps the draws since it was last cleared.
using System.Runtime.InteropServices;
using SDL3;
using Silk.NET.OpenXR;

namespace Microsoft.Xna.Framework.Graphics;

public enum GraphicsProfile { HiDef }
public enum PrimitiveType { TriangleList }
public enum SpriteEffects { None }
public class BlendState { public static readonly BlendState NonPremultiplied = new(); }
public class PresentationParameters { public int BackBufferWidth, BackBufferHeight; }
public record struct Viewport(int X, int Y, int Width, int Height);

public record DrawCall(Texture2D Texture, Rectangle Bounds, Color Color, float Rotation);

public class Texture2D(GraphicsDevice graphicsDevice, int width, int height) : IDisposable
{
    private byte[] _data = new byte[width * height * 4];
    public GraphicsDevice GraphicsDevice => graphicsDevice;
    public int Width => width;
    public int Height => height;
    public bool IsDisposed { get; private set; }

    public void SetData(byte[] data) => _data = [..data];
    public void GetData(byte[] data) => _data.CopyTo(data, 0);
    /// <summary>
    /// Only marks the texture disposed in this stub, whereas FNA releases its GPU resource.
    /// </summary>
    public void Dispose() => IsDisposed = true;
    public override string ToString() => $"Texture2D {width}x{height}";
}

public class RenderTarget2D(GraphicsDevice device, int width, int height) : Texture2D(device, width, height)
{
    internal readonly List<DrawCall> Draws = [];
}

public class SpriteBatch(GraphicsDevice graphicsDevice)
{
    private readonly List<DrawCall> _batch = [];

    public void Begin() => _batch.Clear();
    public void End() => graphicsDevice.Target.AddRange(_batch);

    public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
        Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) =>
        _batch.Add(new DrawCall(texture, new Rectangle(Round(position.X - origin.X * scale.X), Round(position.Y - origin.Y * scale.Y),
            Round(texture.Width * scale.X), Round(texture.Height * scale.Y)), color, rotation));

    private static int Round(float value) => (int)MathF.Round(value);
}

public unsafe class GraphicsDevice
{
    private readonly List<DrawCall> _backBuffer = [];
    private readonly ulong _xrInstance;

    public PresentationParameters PresentationParameters { get; } = new();
    public Viewport Viewport { get; set; }
    public BlendState BlendState { get; set; }
    public Rectangle ScissorRectangle { get; set; }
    public Texture2D[] Textures { get; } = new Texture2D[16];
    public RenderTarget2D RenderTarget { get; private set; }
    public IReadOnlyList<DrawCall> Draws => Target;
    internal List<DrawCall> Target => RenderTarget?.Draws ?? _backBuffer;

    // XR needs Vulkan (SDL_VULKAN_LIBRARY names another loader, as in SDL); the runtime stand-in's
    // instance and system are 1.
    internal GraphicsDevice(int width, int height)
    {
        ResetBackBuffer(width, height);
        SDL.SDL_Log("SDL_GPU Driver: stand-in");
        FNALoggerEXT.LogInfo("FNA3D Driver: SDLGPU");
        uint props = SDL.SDL_GetGlobalProperties();
        if (!SDL.SDL_GetBooleanProperty(props, "SDL.gpu.device.create.xr.enable", false))
            return;
        if (!NativeLibrary.TryLoad(SDL.SDL_GetHint("SDL_VULKAN_LIBRARY") ?? "libvulkan.so.1", out nint vulkan))
        {
            const string error = "Failed to create SDLGPU device: SDL_HINT_GPU_DRIVER vulkan unsupported!";
            if (!FNALoggerEXT.ErrorFirstChanceHandle(error))
                throw new InvalidOperationException(error);
            return;
        }
        NativeLibrary.Free(vulkan);
        *(ulong*)SDL.SDL_GetPointerProperty(props, "SDL.gpu.device.create.xr.instance_out", 0) = _xrInstance = 1;
        *(ulong*)SDL.SDL_GetPointerProperty(props, "SDL.gpu.device.create.xr.system_id_out", 0) = 1;
    }

    internal void ResetBackBuffer(int width, int height)
    {
        (PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight) = (width, height);
        Viewport = new Viewport(0, 0, width, height);
    }

    /// <summary>
    /// Ignores the colour and only empties the current target's recorded draws, whereas FNA fills
    /// the target with the colour.
    /// </summary>
    public void Clear(Color color) => Target.Clear();
    /// <summary>
    /// Leaves Viewport unchanged in this stub; FNA resets it to the target's size, or to the back
    /// buffer's size for null.
    /// </summary>
    public void SetRenderTarget(RenderTarget2D target) => RenderTarget = target;

    /// <summary>
    /// Records one white call bounded by the scissor rectangle and ignores the vertices, indices
    /// and counts, whereas FNA draws the indexed triangles.
    /// </summary>
    public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
        int numVertices, ushort[] indexData, int indexOffset, int primitiveCount) where T : struct =>
        Target.Add(new DrawCall(Textures[0], ScissorRectangle, new Color(255, 255, 255, 255), 0));

    private nint XrFunction(string name)
    {
        nint function;
        fixed (byte* utf8 = System.Text.Encoding.UTF8.GetBytes(name + '\0'))
            XR.Call(SDL_OpenXR_GetXrGetInstanceProcAddr(), _xrInstance, utf8, &function);
        return function;
    }

    public Session? CreateXrSession(SessionCreateInfo createInfo)
    {
        ulong session;
        return XR.Call(XrFunction("xrCreateSession"), _xrInstance, &createInfo, &session) == Result.Success ? new Session(session) : null;
    }

    public Swapchain? CreateXrSwapchain(Session session, int width, int height, out RenderTarget2D[] images, out nint handle)
    {
        SwapchainCreateInfo info = new()
        {
            Type = StructureType.TypeSwapchainCreateInfo, UsageFlags = 1, // colour attachment
            SampleCount = 1, Width = (uint)width, Height = (uint)height, FaceCount = 1, ArraySize = 1, MipCount = 1,
        };
        ulong swapchain;
        Result result = XR.Call(XrFunction("xrCreateSwapchain"), session.Handle, &info, &swapchain);
        images = [new(this, width, height), new(this, width, height), new(this, width, height)];
        handle = (nint)swapchain;
        return result == Result.Success ? new Swapchain(swapchain) : null;
    }

    public void DestroyXrSwapchain(Swapchain swapchain, nint handle) => XR.Call(XrFunction("xrDestroySwapchain"), swapchain.Handle);

    [DllImport("SDL3")] private static extern nint SDL_OpenXR_GetXrGetInstanceProcAddr();
}
