using System.Diagnostics;
using GeckoEngine.Configuration;
using GeckoEngine.OpenXR;
using SDL3;
using Xunit;

namespace GeckoEngine.Tests;

public class XRTests
{
    private const string Xr = "SDL.gpu.device.create.xr.";
    private static readonly string Runtime = Path.Combine(AppContext.BaseDirectory, "libopenxr_standin.so");

    private static void AssertInOrder(string[] lines, string log) =>
        Assert.Equal(lines, lines.Where(log.Contains).OrderBy(line => log.IndexOf(line, StringComparison.Ordinal)));

    private static TestGame RunXR(int frames, Action<TestGame> beforeRun = null)
    {
        SDL.SDL_SetHint("SDL_OPENXR_LIBRARY", Runtime);
        TestGame game = TestGame.Create(frames, new GeckoEngineConfig { UseOpenXR = true });
        beforeRun?.Invoke(game);
        game.Run();
        return game;
    }

    [Fact]
    public void SessionGetsTheAppMetadataAndMirrorsEachRenderedFrame()
    {
        uint props = SDL.SDL_GetGlobalProperties();
        object sdl = null;
        TestGame game = RunXR(3, g => sdl = ((bool)SDL.SDL_GetBooleanProperty(props, Xr + "enable", false), SDL.SDL_GetStringProperty(props, Xr + "application.name", null),
            SDL.SDL_GetNumberProperty(props, Xr + "application.version", 0), SDL.SDL_GetStringProperty(props, Xr + "engine.name", null),
            SDL.SDL_GetNumberProperty(props, Xr + "engine.version", 0)));
        Assert.Equal((true, game.Metadata.AppName, 1L, game.Metadata.EngineName, 1L), sdl);

        Assert.Equal(XRManagerStatus.Running, game.XRStatus);
        AssertInOrder(["to Idle", "to Running", "to Ready", "to Synchronized", "to Visible", "to Focused"], game.Log);
        // The first frame (Synchronized) is not drawn; each later one is drawn to the window, then
        // again into the swapchain image the runtime handed out.
        Assert.Equal(2 * (game.Updates - 1), game.Passes.Count);
        for (int i = 0; i < game.Passes.Count; i += 2)
        {
            Assert.Null(game.Passes[i].Target);
            Assert.Equal(game.Passes[i].Draws, game.Passes[i + 1].Draws);
        }
        Assert.Equal(4, game.Passes.Select(pass => pass.Target).Distinct().Count());
        // Exiting releases the manager, which turns XR off for later devices.
        Assert.False(SDL.SDL_GetBooleanProperty(props, Xr + "enable", true));
    }

    [Fact]
    public void WithoutVulkanTheGameRunsOnWithoutXR()
    {
        TestGame game = RunXR(2, _ => SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", "missing-vulkan.so"));
        SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", null);
        Assert.Contains("[Warning] [FNA3D] Failed to initialize vulkan with OpenXR, will try again without...", game.Log);
        Assert.Equal(XRManagerStatus.Failed, game.XRStatus);
        Assert.Equal([null, null], game.Passes.Select(pass => pass.Target));
    }

    [Fact]
    public void ProgramStartsMirrorsIntoTheHeadsetAndExitsInOrder()
    {
        ProcessStartInfo start = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "GeckoEngine.dll"), "--openxr"]) { RedirectStandardOutput = true };
        start.Environment["FNA_STANDIN_FRAMES"] = "3";
        start.Environment["SDL_OPENXR_LIBRARY"] = Runtime;
        using Process program = Process.Start(start)!;
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();

        Assert.Equal(0, program.ExitCode);
        AssertInOrder(["[Info] [Startup] Starting GeckoEngine...", "[Startup] Initializing OpenXR (previous step took ",
            "[Startup] Initializing graphics (previous step took ", "[Startup] Startup took ",
            "Window closed after 3 frames; its last frame showed:\nDrawCall {",
            "OpenXR stand-in: session destroyed; 4 frames ended, 3 showing the swapchain image", "OpenXR stand-in: instance destroyed"], output);
    }
}
