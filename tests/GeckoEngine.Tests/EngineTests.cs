/*
 * Each test runs a TestGame for a set number of frames through its static Run, then checks the
 * recorded update count, draw passes and console log. The areas covered are scheduling, threading,
 * scene layout across a resize, dependency lookup, content reload, GUI drawing, input driver
 * defaults and the OpenXR path. Callbacks given to Run execute after every update inside the live
 * game loop. The XR tests set an SDL hint so that a runtime library beside the test assembly is
 * loaded. The last test launches the built program as its own process and checks the order of its
 * standard output.
 */
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using GeckoEngine.Configuration;
using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;
using GeckoEngine.Graphics.Textures;
using GeckoEngine.Input;
using GeckoEngine.OpenXR;
using ImGuiNET;
using SDL3;
using Xunit;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace GeckoEngine.Tests;

public sealed class NativeImGuiFactAttribute : FactAttribute
{
    /// <summary>
    /// Skip stays null on x64, which lets the fact run; on any other architecture the fact is
    /// skipped with the given reason.
    /// </summary>
    public NativeImGuiFactAttribute() => Skip = RuntimeInformation.OSArchitecture == Architecture.X64
        ? null : "ImGui.NET's native cimgui is x64 only; the stand-in draws nothing.";
}

public class EngineTests
{
    [Fact]
    public void SchedulersRunQueuedWorkOnTheNextUpdateAndDraw()
    {
        int ranOnUpdate = 0, ranOnDraw = 0, repeats = 0;
        TestGame game = TestGame.Run(3, g =>
        {
            // Work is queued only in the first update, so every count below is measured from that
            // one point.
            if (g.Updates != 1) return;
            // This runs inside base.Update of the second update, before Updates is incremented, so
            // it stores 1 + 1 = 2.
            g.Scheduler.Schedule(() => ranOnUpdate = g.Updates + 1);
            // This runs in the first draw, before that draw's EndDraw records a pass, so
            // Passes.Count is 0 and it stores 1.
            g.GraphicsScheduler.Schedule(() => ranOnDraw = g.Passes.Count + 1);
            // Work queued by queued work waits for the next call.
            g.Scheduler.Schedule(Again);
            // Again re-queues itself each time it runs, so it runs once per update after the first
            // rather than repeatedly within one call.
            void Again() { repeats++; g.Scheduler.Schedule(Again); }
        });
        // With three updates this expects (2, 1, 2).
        Assert.Equal((2, 1, game.Updates - 1), (ranOnUpdate, ranOnDraw, repeats));
    }

    [Fact]
    public void MultithreadedModeUpdatesOnItsOwnThreadUntilAnUpdateThrows()
    {
        List<string> threads = [];
        GeckoEngineConfig threaded = new() { UseMultithreading = true };
        // Only the exception can end the game before its thousandth frame.
        TestGame game = TestGame.Run(1000, g =>
        {
            threads.Add(Thread.CurrentThread.Name);
            if (g.Updates == 3) throw new InvalidOperationException("broken");
        }, threaded);
        // The first update runs on the calling thread and the next two on the named update thread;
        // the throw in the third update stops any further updates.
        Assert.Equal([Thread.CurrentThread.Name, "GeckoEngine Update Thread", "GeckoEngine Update Thread"], threads);
        Assert.Contains("[Critical] [Update] Critical exception in update thread: System.InvalidOperationException: broken", game.Log);
        Assert.True(game.Passes.Count < 1000);

        // Run waits for an update still running as the window closes.
        bool updating = false;
        // The second update sleeps for 200 ms, so updating still being false once Run returns
        // shows that Run waited for it.
        TestGame.Run(3, g => { if (g.Updates == 2) { updating = true; Thread.Sleep(200); updating = false; } }, threaded);
        Assert.False(updating);
    }

    [Fact]
    public void TestSceneIsDrawnInOrderAndFollowsAResize()
    {
        TestGame game = TestGame.Run(3, g => { if (g.Updates == 2) g.Window.Resize(1024, 768); });
        var (first, last) = (game.Passes[0].Draws, game.Passes[^1].Draws);
        // The fourth draw's X differs between passes, so the first pass's value is reused for both
        // blue and red boxes in that column.
        int x = first[3].Bounds.X;
        // At 800×480 the large square is centred: (800 - 256) / 2 = 272 and (480 - 256) / 2 = 112.
        // The third box sits in the corner: 800 - 128 = 672 and 480 - 128 = 352.
        Assert.Equal([(new(272, 112, 256, 256), Color.HotPink.ToArgb()), (new(336, 176, 128, 128), Color.Red.ToArgb()),
                (new(672, 352, 128, 128), Color.MediumPurple.ToArgb()), (new(x, 176, 128, 128), Color.Blue.ToArgb()),
                (new(x, 304, 128, 128), Color.Red.ToArgb()), (new Rectangle(0, 0, 128, 128), Color.Fuchsia.ToArgb())],
            first.Select(d => (d.Bounds, Color.FromArgb(d.Color.A, d.Color.R, d.Color.G, d.Color.B).ToArgb())));
        // Every shape draws the white pixel texture, stretched and tinted per draw.
        Assert.All(game.Passes.SelectMany(pass => pass.Draws), d => Assert.Same(game.WhitePixel.TextureXna, d.Texture));
        // Six draws in each of three passes.
        Assert.Equal(18, game.Passes.Sum(pass => pass.Draws.Length));
        // Both the first draw's rotation and the fourth draw's X change between the first and last
        // pass.
        Assert.NotEqual((first[0].Rotation, x), (last[0].Rotation, last[3].Bounds.X));
        Assert.Equal("stand-in", game.GraphicsBackendInUse);

        Assert.Contains("[Debug] [Window] Window size changed to Rectangle { X = 0, Y = 0, Width = 1024, Height = 768 }", game.Log);
        Assert.Equal(new(1024, 768), game.Root.Size);
        // The corner box follows the resize: 1024 - 128 = 896 and 768 - 128 = 640.
        Assert.Equal(new Rectangle(896, 640, 128, 128), last[2].Bounds);
    }

    [Fact]
    public void DependenciesResolveThroughParentsUpToTheGame() => TestGame.Run(1, game =>
    {
        Box box = new();
        // The detached box has no parent chain leading to the game, so the lookup throws.
        Assert.Throws<InvalidOperationException>(() => box.Dependencies.MustGet<GeckoGame>());
        game.Root.Add(box);
        Assert.Same(game, box.Dependencies.MustGet<GeckoGame>());
        // The game's own container rejects additions, while Root's container accepts them.
        Assert.Throws<InvalidOperationException>(() => game.Dependencies.Add(new ColourProvider(Color.Red)));
        game.Root.Dependencies.Add(new ColourProvider(Color.Red));
        Assert.Equal(Color.Red, box.Dependencies.MustGet<ColourProvider>().Color);
        game.Root.Dependencies.Remove<ColourProvider>();
        Assert.False(game.Root.Dependencies.Contains<ColourProvider>());
        // With Root's provider removed, the lookup falls through to a Fuchsia provider higher up
        // the chain.
        Assert.Equal(Color.Fuchsia, box.Dependencies.MustGet<ColourProvider>().Color);
    });

    [Fact]
    public void ReloadKeepsTheWhitePixelAndReplacesTheTextureLoaderWhileTheGuiHasItsAtlas()
    {
        (object, object, object) before = default;
        object gui = null;
        TestGame game = TestGame.Run(2, g =>
        {
            ImGuiIOPtr io = ImGui.GetIO();
            // This is overwritten every update, so the value checked afterwards comes from the
            // last update, which runs after the reload.
            gui = (io.DisplaySize.X, io.DisplaySize.Y, io.Fonts.TexWidth, io.Fonts.TexHeight) == (800, 480, Atlas().Width, Atlas().Height);
            if (g.Updates != 1) return;
            // These are captured just before the reload, so they can be compared with what remains
            // after Run.
            before = (g.WhitePixel, g.WhitePixel.TextureXna, g.Dependencies.MustGet<TextureLoader>());
            g.Reload();
        });
        Assert.Equal(true, gui);
        var texture = game.WhitePixel.TextureXna;
        byte[] rgba = new byte[4];
        texture.GetData(rgba);
        // The white pixel is a 1×1 texture whose four RGBA bytes are all 0xFF.
        Assert.Equal((1, 1, 0xFFFFFFFF), (texture.Width, texture.Height, BitConverter.ToUInt32(rgba)));
        Assert.Same(before.Item1, game.WhitePixel);
        Assert.NotSame(before.Item2, texture);
        Assert.NotSame(before.Item3, game.Dependencies.MustGet<TextureLoader>());
        // This is checked after Run has returned, so it reflects the texture's state once the game
        // has shut down.
        Assert.True(texture.IsDisposed);
    }

    private static Microsoft.Xna.Framework.Graphics.Texture2D Atlas() =>
        ((XnaTexture)GCHandle.FromIntPtr(ImGui.GetIO().Fonts.TexID).Target).TextureXna;

    [NativeImGuiFact]
    public void SubmittedGuiWindowIsDrawnOverTheSceneAndNothingElseIs()
    {
        // The game runs twice, with and without a submitted window, so extra draws can be
        // attributed to that window alone.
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
            // The six scene draws come first; more draws appear only when a window was submitted,
            // and all of those use the font atlas.
            Assert.Equal(submit, draws.Length > 6);
            Assert.All(draws[6..], d => Assert.Same(atlas, d.Texture));
        }
    }

    /// <summary>
    /// This driver overrides only the type and activity, leaving the other members at their base
    /// behaviour.
    /// </summary>
    private class CursorOnlyDriver : InputDriver
    {
        public override InputType Type => InputType.Cursor;
        public override bool IsActive => true;
    }

    [Fact]
    public void InputDriverDefaultsHoldForMembersADriverDoesNotOverride()
    {
        using CursorOnlyDriver driver = new();
        Assert.True(driver.Initialize());
        Assert.Throws<InputTypeNotSupportedException>(() => driver.CursorPosition);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ButtonState);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ScrollDelta);
    }
}

public class XRTests
{
    /// <summary>
    /// Prefix of the SDL global property names that set up the XR device.
    /// </summary>
    private const string Xr = "SDL.gpu.device.create.xr.";
    private static readonly string Runtime = Path.Combine(AppContext.BaseDirectory, "libopenxr_standin.so");

    private static void AssertInOrder(string[] lines, string log) =>
        Assert.Equal(lines, lines.Where(log.Contains).OrderBy(line => log.IndexOf(line, StringComparison.Ordinal)));

    private static TestGame RunXR(int frames, Action<TestGame> afterUpdate = null)
    {
        // The hint is set before the run, so SDL loads the runtime library from the test
        // directory.
        SDL.SDL_SetHint("SDL_OPENXR_LIBRARY", Runtime);
        return TestGame.Run(frames, afterUpdate, new GeckoEngineConfig { UseOpenXR = true });
    }

    [Fact]
    public void SessionGetsTheAppMetadataAndMirrorsEachRenderedFrame()
    {
        uint props = SDL.SDL_GetGlobalProperties();
        object sdl = null;
        TestGame game = RunXR(3, _ => sdl = ((bool)SDL.SDL_GetBooleanProperty(props, Xr + "enable", false), SDL.SDL_GetStringProperty(props, Xr + "application.name", null),
            SDL.SDL_GetNumberProperty(props, Xr + "application.version", 0), SDL.SDL_GetStringProperty(props, Xr + "engine.name", null)));
        Assert.Equal((true, "GeckoEngine Application", 1L, "GeckoEngine"), sdl);

        Assert.Equal(XRManagerStatus.Running, game.XRStatus);
        AssertInOrder(["to Idle", "to Running", "to Ready", "to Synchronized", "to Visible", "to Focused"], game.Log);
        // The first frame (Synchronized) is not drawn; later ones go to the window, then the headset.
        Assert.Equal(2 * (game.Updates - 1), game.Passes.Count);
        // In each pair the first pass goes to the window, with a null target, and both passes hold
        // identical draws.
        Assert.All(game.Passes.Chunk(2), pair => Assert.Equal((null, true), (pair[0].Target, pair[0].Draws.SequenceEqual(pair[1].Draws))));
        Assert.Equal(4, game.Passes.Select(pass => pass.Target).Distinct().Count());
        Assert.False(SDL.SDL_GetBooleanProperty(props, Xr + "enable", true));
    }

    [Fact]
    public void WithoutVulkanTheGameRunsOnWithoutXR()
    {
        // Vulkan cannot be loaded, so XR setup fails; the hint is cleared afterwards so it does
        // not affect later tests.
        SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", "missing-vulkan.so");
        TestGame game = RunXR(2);
        SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", null);
        Assert.Contains("[Warning] [FNA3D] Failed to initialize vulkan with OpenXR, will try again without...", game.Log);
        Assert.Equal(XRManagerStatus.Failed, game.XRStatus);
        // Both passes go only to the window.
        Assert.Equal([null, null], game.Passes.Select(pass => pass.Target));
    }

    [Fact]
    public void ProgramStartsMirrorsIntoTheHeadsetAndExitsInOrder()
    {
        ProcessStartInfo start = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "GeckoEngine.dll"), "--openxr"]) { RedirectStandardOutput = true };
        start.Environment["FNA_STANDIN_FRAMES"] = "3";
        start.Environment["SDL_OPENXR_LIBRARY"] = Runtime;
        using Process program = Process.Start(start)!;
        // All output is read before WaitForExit, so a full output pipe cannot stall the child
        // process.
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();

        Assert.Equal(0, program.ExitCode);
        AssertInOrder(["[Startup] Starting GeckoEngine...", "Initializing OpenXR (previous step took ", "Initializing graphics (previous step took ",
            "[SDL] SDL_GPU Driver: stand-in\n[Info] [FNA3D] FNA3D Driver: SDLGPU", "[Startup] Startup took ", "its last frame showed:\nDrawCall {",
            "session destroyed; 4 frames ended, 3 showing the swapchain image", "instance destroyed"], output);
    }
}
