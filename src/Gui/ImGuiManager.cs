using System.Numerics;
using System.Runtime.InteropServices;
using GeckoEngine.Graphics.Textures;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = System.Numerics.Vector2;

namespace GeckoEngine.Gui;

// Update starts a frame that game code fills after base.Update; Draw renders it, and a second Draw
// in a frame (the headset's) draws the same lists. The lock keeps the two threads apart.
public unsafe class ImGuiManager : IDisposable
{
    private readonly GeckoGame _game;
    private readonly Lock _lock = new();
    private nint _context;
    private bool _frameBegun;
    // Draw commands name their texture by a handle to its XnaTexture.
    private GCHandle _fontTexture;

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
            ImGuiIOPtr io = ImGui.GetIO();
            // The first update comes once the device exists.
            if (!_fontTexture.IsAllocated)
            {
                io.Fonts.GetTexDataAsRGBA32(out byte* pixels, out int width, out int height);
                _fontTexture = GCHandle.Alloc(XnaTexture.FromRawBytes(_game.GraphicsDevice, new ReadOnlySpan<byte>(pixels, width * height * 4), width, height));
                io.Fonts.SetTexID(GCHandle.ToIntPtr(_fontTexture));
                io.Fonts.ClearTexData();
            }
            // A frame that was never drawn is closed before the next begins.
            if (_frameBegun) ImGui.EndFrame();

            PresentationParameters backBuffer = _game.GraphicsDevice.PresentationParameters;
            io.DisplaySize = new Vector2(backBuffer.BackBufferWidth, backBuffer.BackBufferHeight);
            // ImGui refuses a zero time step.
            io.DeltaTime = Math.Max((float)gameTime.ElapsedGameTime.TotalSeconds, 1e-5f);
            ImGui.NewFrame();
            _frameBegun = true;
        }
    }

    public void Draw(GameTime gameTime)
    {
        lock (_lock)
        {
            if (_context == 0) return;
            if (_frameBegun) ImGui.Render();
            _frameBegun = false;

            GraphicsDevice device = _game.GraphicsDevice;
            ImDrawDataPtr drawData = ImGui.GetDrawData();
            for (int n = 0; n < drawData.CmdListsCount; n++)
            {
                ImDrawListPtr list = drawData.CmdListsRange[n];
                ImDrawVert[] vertices = new ReadOnlySpan<ImDrawVert>((void*)list.VtxBuffer.Data, list.VtxBuffer.Size).ToArray();
                ushort[] indices = new ReadOnlySpan<ushort>((void*)list.IdxBuffer.Data, list.IdxBuffer.Size).ToArray();
                for (int i = 0; i < list.CmdBuffer.Size; i++)
                {
                    ImDrawCmdPtr command = list.CmdBuffer[i];
                    Vector4 clip = command.ClipRect;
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
            if (!_fontTexture.IsAllocated) return;
            ((XnaTexture)_fontTexture.Target).TextureXna.Dispose();
            _fontTexture.Free();
        }
    }
}
