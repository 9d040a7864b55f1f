using System.Drawing;
using System.Runtime.InteropServices;
using GeckoEngine.Configuration;
using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;
using GeckoEngine.Graphics.Textures;
using GeckoEngine.Input;
using ImGuiNET;
using Xunit;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace GeckoEngine.Tests;

public sealed class NativeImGuiFactAttribute : FactAttribute
{
    public NativeImGuiFactAttribute() => Skip = RuntimeInformation.OSArchitecture == Architecture.X64
        ? null : "ImGui.NET ships its native cimgui for x64 only; the stand-in here draws no windows.";
}

public class EngineTests
{
    [Fact]
    public void NativeLogLinesReachTheLoggerAndTheFirstDriverNameWins()
    {
        TestGame game = TestGame.Run(1);
        Assert.Contains("[Debug] [SDL] SDL_GPU Driver: stand-in\n[Info] [FNA3D] FNA3D Driver: SDLGPU", game.Log);
        Assert.Equal("stand-in", game.GraphicsBackendInUse);
    }

    [Fact]
    public void SchedulersRunQueuedWorkOnTheNextUpdateAndDraw()
    {
        int ranOnUpdate = 0, ranOnDraw = 0, repeats = 0;
        TestGame game = TestGame.Run(3, g =>
        {
            if (g.Updates != 1) return;
            g.Scheduler.Schedule(() => ranOnUpdate = g.Updates + 1);
            g.GraphicsScheduler.Schedule(() => ranOnDraw = g.Passes.Count + 1);
            // Work queued by queued work waits for the next call.
            g.Scheduler.Schedule(Again);
            void Again() { repeats++; g.Scheduler.Schedule(Again); }
        });
        Assert.Equal((2, 1, game.Updates - 1), (ranOnUpdate, ranOnDraw, repeats));
    }

    [Fact]
    public void MultithreadedModeUpdatesOnItsOwnThreadUntilAnUpdateThrows()
    {
        List<string> threads = [];
        // The window would stay open for a thousand frames; only the exception can end it sooner.
        TestGame game = TestGame.Run(1000, g =>
        {
            threads.Add(Thread.CurrentThread.Name);
            if (g.Updates == 3) throw new InvalidOperationException("broken");
        }, new GeckoEngineConfig { UseMultithreading = true });
        Assert.Equal([Thread.CurrentThread.Name, "GeckoEngine Update Thread", "GeckoEngine Update Thread"], threads);
        Assert.Contains("[Critical] [Update] Critical exception in update thread: System.InvalidOperationException: broken", game.Log);
        Assert.True(game.Passes.Count < 1000);
    }

    [Fact]
    public void TestSceneIsDrawnInOrderAndFollowsAResize()
    {
        TestGame game = TestGame.Run(3, g => { if (g.Updates == 2) g.Window.Resize(1024, 768); });
        var (first, last) = (game.Passes[0].Draws, game.Passes[^1].Draws);
        // The blue box is centred on the moving composite at the left edge's centre, the red
        // spinning one 128 below; each frame starts from a cleared back buffer.
        int x = first[3].Bounds.X;
        Assert.Equal([(new(272, 112, 256, 256), Color.HotPink), (new(336, 176, 128, 128), Color.Red), (new(672, 352, 128, 128), Color.MediumPurple),
                (new(x, 176, 128, 128), Color.Blue), (new(x, 304, 128, 128), Color.Red), (new Rectangle(0, 0, 128, 128), Color.Fuchsia)],
            first.Select(d => (d.Bounds, Color.FromArgb(d.Color.A, d.Color.R, d.Color.G, d.Color.B))), (a, b) => a.Item1 == b.Item1 && a.Item2.ToArgb() == b.Item2.ToArgb());
        Assert.All(game.Passes.SelectMany(pass => pass.Draws), d => Assert.Same(game.WhitePixel.TextureXna, d.Texture));
        Assert.Equal(18, game.Passes.Sum(pass => pass.Draws.Length));
        // Game time turns the spinning boxes and moves the composite.
        Assert.NotEqual((first[0].Rotation, x), (last[0].Rotation, last[3].Bounds.X));

        Assert.Contains("[Debug] [Window] Window size changed to Rectangle { X = 0, Y = 0, Width = 1024, Height = 768 }", game.Log);
        Assert.Equal(new(1024, 768), game.Root.Size);
        Assert.Equal(new Rectangle(896, 640, 128, 128), last[2].Bounds);
    }

    [Fact]
    public void DependenciesResolveThroughParentsUpToTheGame()
    {
        TestGame game = TestGame.Create(1);
        Box box = new();
        Assert.Throws<InvalidOperationException>(() => box.Dependencies.MustGet<GeckoGame>());
        game.Root.Add(box);
        Assert.Same(game, box.Dependencies.MustGet<GeckoGame>());
        Assert.Throws<InvalidOperationException>(() => game.Dependencies.Add(new ColourProvider(Color.Red)));
        // The nearest container wins, until its entry is removed.
        game.Root.Dependencies.Add(new ColourProvider(Color.Red));
        Assert.Equal(Color.Red, box.Dependencies.MustGet<ColourProvider>().Color);
        game.Root.Dependencies.Remove<ColourProvider>();
        Assert.False(game.Root.Dependencies.Contains<ColourProvider>());
        Assert.Equal(Color.Fuchsia, box.Dependencies.MustGet<ColourProvider>().Color);
        game.Dispose();
    }

    [Fact]
    public void ReloadKeepsTheWhitePixelAndReplacesTheTextureLoader()
    {
        (object, object, object) before = default;
        TestGame game = TestGame.Run(2, g =>
        {
            if (g.Updates != 1) return;
            before = (g.WhitePixel, g.WhitePixel.TextureXna, g.Dependencies.MustGet<TextureLoader>());
            g.Reload();
        });
        var texture = game.WhitePixel.TextureXna;
        byte[] rgba = new byte[4];
        texture.GetData(rgba);
        Assert.Equal((1, 1, 0xFFFFFFFF), (texture.Width, texture.Height, BitConverter.ToUInt32(rgba)));
        Assert.Same(before.Item1, game.WhitePixel);
        Assert.NotSame(before.Item2, texture);
        Assert.NotSame(before.Item3, game.Dependencies.MustGet<TextureLoader>());
        Assert.True(texture.IsDisposed); // exiting unloads the content
    }

    private static object Atlas() => ((XnaTexture)GCHandle.FromIntPtr(ImGui.GetIO().Fonts.TexID).Target).TextureXna;

    [Fact]
    public void GuiFrameTakesTheBackBufferSizeAndTheUploadedAtlas()
    {
        (object, object) seen = default;
        TestGame.Run(1, _ =>
        {
            ImGuiIOPtr io = ImGui.GetIO();
            var atlas = (Microsoft.Xna.Framework.Graphics.Texture2D)Atlas();
            seen = ((io.DisplaySize.X, io.DisplaySize.Y, io.Fonts.TexWidth, io.Fonts.TexHeight), (800f, 480f, atlas.Width, atlas.Height));
        });
        Assert.Equal(seen.Item2, seen.Item1);
    }

    [NativeImGuiFact]
    public void SubmittedGuiWindowIsDrawnOverTheSceneAndNothingElseIs()
    {
        foreach (bool submit in new[] { true, false })
        {
            object atlas = null;
            TestGame game = TestGame.Run(2, _ =>
            {
                atlas = Atlas();
                if (!submit) return;
                ImGui.Begin("Test");
                ImGui.Text("hello");
                ImGui.End();
            });
            var draws = game.Passes[^1].Draws;
            Assert.All(draws[..6], d => Assert.Same(game.WhitePixel.TextureXna, d.Texture));
            Assert.Equal(submit, draws.Length > 6);
            Assert.All(draws[6..], d => Assert.Same(atlas, d.Texture));
        }
    }

    private class CursorDriver : InputDriver
    {
        public override InputType Type => InputType.Cursor;
        public override bool IsActive => true;
    }

    [Fact]
    public void InputDriverDefaultsHoldForMembersADriverDoesNotOverride()
    {
        using CursorDriver driver = new();
        Assert.True(driver.Initialize());
        Assert.Throws<InputTypeNotSupportedException>(() => driver.CursorPosition);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ButtonState);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ScrollDelta);
    }
}
