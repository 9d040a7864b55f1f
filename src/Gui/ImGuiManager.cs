using System.Numerics;
using System.Runtime.InteropServices;
using GeckoEngine.Graphics.Textures;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = System.Numerics.Vector2;

namespace GeckoEngine.Gui;

/// <summary>
/// Runs one Dear ImGui context for the game: Update starts a frame that game code can fill after
/// base.Update, and Draw renders it over the scene. A lock keeps the two apart when they run on two
/// threads; Draw may run more than once a frame (window and headset) and draws the same lists.
/// </summary>
public unsafe class ImGuiManager : IDisposable
{
    private readonly GeckoGame _game;
    private readonly object _lock = new();
    private readonly RasterizerState _scissor = new() { ScissorTestEnable = true };
    private nint _context;
    private bool _frameBegun;
    private XnaTexture _fontTexture;
    // Draw commands name their texture by a handle to its XnaTexture.
    private GCHandle _fontHandle;

    public ImGuiManager(GeckoGame game)
    {
        _game = game;
        _context = ImGui.CreateContext();
        ImGui.SetCurrentContext(_context);

        // The atlas frees the font data itself, so it must come from ImGui's allocator.
        byte[] font = Fonts.Tahoma;
        nint fontData = ImGui.MemAlloc((uint)font.Length);
        Marshal.Copy(font, 0, fontData, font.Length);
        ImGui.GetIO().Fonts.AddFontFromMemoryTTF(fontData, font.Length, 16);
    }

    public void Update(GameTime gameTime)
    {
        lock (_lock)
        {
            if (_context == 0) return;
            // Update runs first once the device exists, so the atlas is uploaded before any frame.
            if (_fontTexture == null) UploadFontAtlas();
            // A frame that was never drawn is closed before the next begins.
            if (_frameBegun) ImGui.EndFrame();

            ImGuiIOPtr io = ImGui.GetIO();
            PresentationParameters backBuffer = _game.GraphicsDevice.PresentationParameters;
            io.DisplaySize = new Vector2(backBuffer.BackBufferWidth, backBuffer.BackBufferHeight);
            // ImGui refuses a zero time step, which two quick updates can measure.
            io.DeltaTime = Math.Max((float)gameTime.ElapsedGameTime.TotalSeconds, 1e-5f);
            ImGui.NewFrame();
            _frameBegun = true;
        }
    }

    private void UploadFontAtlas()
    {
        ImFontAtlasPtr fonts = ImGui.GetIO().Fonts;
        fonts.GetTexDataAsRGBA32(out byte* pixels, out int width, out int height);
        _fontTexture = XnaTexture.FromRawBytes(_game.GraphicsDevice, new ReadOnlySpan<byte>(pixels, width * height * 4), width, height);
        _fontHandle = GCHandle.Alloc(_fontTexture);
        fonts.SetTexID(GCHandle.ToIntPtr(_fontHandle));
        fonts.ClearTexData();
    }

    public void Draw(GameTime gameTime)
    {
        lock (_lock)
        {
            if (_context == 0 || _fontTexture == null) return;
            if (_frameBegun)
            {
                ImGui.Render();
                _frameBegun = false;
            }

            GraphicsDevice device = _game.GraphicsDevice;
            device.RasterizerState = _scissor;
            ImDrawDataPtr drawData = ImGui.GetDrawData();
            for (int n = 0; n < drawData.CmdListsCount; n++)
            {
                ImDrawListPtr list = drawData.CmdListsRange[n];
                ImDrawVert[] vertices = new ReadOnlySpan<ImDrawVert>((void*)list.VtxBuffer.Data, list.VtxBuffer.Size).ToArray();
                ushort[] indices = new ReadOnlySpan<ushort>((void*)list.IdxBuffer.Data, list.IdxBuffer.Size).ToArray();
                for (int i = 0; i < list.CmdBuffer.Size; i++)
                {
                    ImDrawCmdPtr command = list.CmdBuffer[i];
                    Vector4 clip = command.ClipRect - new Vector4(drawData.DisplayPos, drawData.DisplayPos.X, drawData.DisplayPos.Y);
                    device.ScissorRectangle = new Rectangle((int)clip.X, (int)clip.Y, (int)(clip.Z - clip.X), (int)(clip.W - clip.Y));
                    device.Textures[0] = ((XnaTexture)GCHandle.FromIntPtr(command.TextureId).Target).TextureXna;
                    device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, (int)command.VtxOffset,
                        vertices.Length - (int)command.VtxOffset, indices, (int)command.IdxOffset, (int)command.ElemCount / 3);
                }
            }
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_context == 0) return;
            ImGui.DestroyContext(_context);
            _context = 0;
            if (_fontHandle.IsAllocated) _fontHandle.Free();
            _fontTexture?.TextureXna.Dispose();
        }
        GC.SuppressFinalize(this);
    }
}
