// Stand-in for FNA's graphics (Microsoft.Xna.Framework.Graphics) and the fork's OpenXR calls: the
// device draws no pixels but keeps, per target, the draws since the target was last cleared. It
// logs its creation as FNA3D does and takes OpenXR from the runtime that SDL loaded.
using System.Runtime.InteropServices;
using SDL3;
using Silk.NET.OpenXR;

namespace Microsoft.Xna.Framework.Graphics;

public enum GraphicsProfile { Reach, HiDef }
public enum PrimitiveType { TriangleList }
public enum SpriteEffects { None }

public class BlendState { public static readonly BlendState NonPremultiplied = new(); }
public class RasterizerState { public bool ScissorTestEnable; }
public class PresentationParameters { public int BackBufferWidth, BackBufferHeight; }
public record struct Viewport(int X, int Y, int Width, int Height);

/// <summary>What one draw put on its target: a sprite's unrotated bounds, or a primitive batch's
/// scissor rectangle.</summary>
public record DrawCall(Texture2D Texture, Rectangle Bounds, Color Color, float Rotation, int Triangles);

public class Texture2D(GraphicsDevice graphicsDevice, int width, int height) : IDisposable
{
    private byte[] _data = new byte[width * height * 4];

    public GraphicsDevice GraphicsDevice { get; } = graphicsDevice;
    public int Width { get; } = width;
    public int Height { get; } = height;
    public bool IsDisposed { get; private set; }

    public void SetData(byte[] data) => _data = [..data];
    public void GetData(byte[] data) => _data.CopyTo(data, 0);
    public void Dispose() => IsDisposed = true;
    public override string ToString() => $"Texture2D {Width}x{Height}";
}

public class RenderTarget2D(GraphicsDevice device, int width, int height) : Texture2D(device, width, height)
{
    internal readonly List<DrawCall> Draws = [];
}

public class SpriteBatch(GraphicsDevice graphicsDevice)
{
    private readonly List<DrawCall> _batch = [];

    public void Begin() => _batch.Clear();

    public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
        Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
    {
        // The origin (in texels) lands on position, so the unrotated top-left is shifted back by it.
        float x = position.X - origin.X * scale.X, y = position.Y - origin.Y * scale.Y;
        _batch.Add(new DrawCall(texture, new Rectangle((int)MathF.Round(x), (int)MathF.Round(y),
            (int)MathF.Round(texture.Width * scale.X), (int)MathF.Round(texture.Height * scale.Y)), color, rotation, 2));
    }

    public void End() => graphicsDevice.Record(_batch);
}

public unsafe class GraphicsDevice : IDisposable
{
    private const string XrEnable = "SDL.gpu.device.create.xr.enable";
    private readonly List<DrawCall> _backBuffer = [];
    private readonly ulong _xrInstance;

    public PresentationParameters PresentationParameters { get; } = new();
    public Viewport Viewport { get; set; }
    public BlendState BlendState { get; set; }
    public RasterizerState RasterizerState { get; set; }
    public Rectangle ScissorRectangle { get; set; }
    public Texture2D[] Textures { get; } = new Texture2D[16];
    public RenderTarget2D RenderTarget { get; private set; }

    /// <summary>The draws on the current target since it was last cleared.</summary>
    public IReadOnlyList<DrawCall> Draws => Target;
    private List<DrawCall> Target => RenderTarget?.Draws ?? _backBuffer;

    internal GraphicsDevice(int width, int height)
    {
        ResetBackBuffer(width, height);
        SDL.SDL_Log("SDL_GPU Driver: stand-in");
        FNALoggerEXT.LogInfo("FNA3D Driver: SDLGPU");

        uint props = SDL.SDL_GetGlobalProperties();
        if (!SDL.SDL_GetBooleanProperty(props, XrEnable, false))
            return;

        // SDL's GPU device needs Vulkan for OpenXR; SDL_VULKAN_LIBRARY names another loader, as in SDL.
        if (!NativeLibrary.TryLoad(SDL.SDL_GetHint("SDL_VULKAN_LIBRARY") ?? "libvulkan.so.1", out nint vulkan))
        {
            const string error = "Failed to create SDLGPU device: SDL_HINT_GPU_DRIVER vulkan unsupported!";
            if (!FNALoggerEXT.ErrorFirstChanceHandle(error))
                throw new InvalidOperationException(error);
            return;
        }
        NativeLibrary.Free(vulkan);

        // SDL would create the instance here; the runtime stand-in's instance and system are both 1.
        _xrInstance = 1;
        *(ulong*)SDL.SDL_GetPointerProperty(props, "SDL.gpu.device.create.xr.instance_out", 0) = _xrInstance;
        *(ulong*)SDL.SDL_GetPointerProperty(props, "SDL.gpu.device.create.xr.system_id_out", 0) = 1;
    }

    internal void ResetBackBuffer(int width, int height)
    {
        PresentationParameters.BackBufferWidth = width;
        PresentationParameters.BackBufferHeight = height;
        Viewport = new Viewport(0, 0, width, height);
    }

    internal void Record(IEnumerable<DrawCall> draws) => Target.AddRange(draws);

    public void Clear(Color color) => Target.Clear();

    public void SetRenderTarget(RenderTarget2D target)
    {
        RenderTarget = target;
        Viewport = target == null
            ? new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight)
            : new Viewport(0, 0, target.Width, target.Height);
    }

    public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
        int numVertices, ushort[] indexData, int indexOffset, int primitiveCount) where T : struct =>
        Record([new DrawCall(Textures[0], ScissorRectangle, Color.White, 0, primitiveCount)]);

    private nint XrFunction(string name)
    {
        nint function;
        fixed (byte* utf8 = System.Text.Encoding.UTF8.GetBytes(name + '\0'))
            XR.Call(XrInterop.SDL_OpenXR_GetXrGetInstanceProcAddr(), _xrInstance, utf8, &function);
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

    public void Dispose() { }
}

internal static partial class XrInterop
{
    [LibraryImport("SDL3")]
    internal static partial nint SDL_OpenXR_GetXrGetInstanceProcAddr();
}
