using System.Numerics;
using System.Runtime.InteropServices;
using GeckoEngine.Graphics.Textures;
using ImGuiNET;
using Xunit;

namespace GeckoEngine.Tests;

/// <summary>A test of what ImGui.NET's real native library draws, which exists for x64 only.</summary>
public sealed class NativeImGuiFactAttribute : FactAttribute
{
    public NativeImGuiFactAttribute()
    {
        if (RuntimeInformation.OSArchitecture != Architecture.X64)
            Skip = "ImGui.NET ships cimgui for x64 only; the stand-in here draws no windows.";
    }
}

public class GuiTests
{
    private static Microsoft.Xna.Framework.Graphics.Texture2D Atlas() =>
        ((XnaTexture)GCHandle.FromIntPtr(ImGui.GetIO().Fonts.TexID).Target).TextureXna;

    [Fact]
    public void FrameTakesTheBackBufferSizeAndTheUploadedAtlas()
    {
        TestGame game = TestGame.Create(1);
        (Vector2, int, int, int, int) seen = default;
        game.AfterUpdate = _ =>
        {
            ImGuiIOPtr io = ImGui.GetIO();
            seen = (io.DisplaySize, io.Fonts.TexWidth, io.Fonts.TexHeight, Atlas().Width, Atlas().Height);
        };
        game.Run();

        Assert.Equal(new Vector2(800, 480), seen.Item1);
        Assert.Equal((seen.Item2, seen.Item3), (seen.Item4, seen.Item5));
    }

    [NativeImGuiFact]
    public void SubmittedWindowIsDrawnOverTheSceneAndNothingElseIs()
    {
        foreach (bool submit in new[] { true, false })
        {
            TestGame game = TestGame.Create(2);
            game.Root.Add(new Screens.DrawableTestScene());
            object atlas = null;
            game.AfterUpdate = _ =>
            {
                atlas = Atlas();
                if (!submit) return;
                ImGui.Begin("Test");
                ImGui.Text("hello");
                ImGui.End();
            };
            game.Run();

            var gui = game.Passes[^1].Draws.Skip(6).ToList();
            Assert.All(game.Passes[^1].Draws.Take(6), draw => Assert.Same(game.WhitePixel.TextureXna, draw.Texture));
            Assert.Equal(submit, gui.Count > 0);
            Assert.All(gui, draw => Assert.Same(atlas, draw.Texture));
        }
    }
}
