using GeckoEngine.Configuration;
using GeckoEngine.OpenXR;
using GeckoEngine.Screens;
using SDL3;
using Xunit;

namespace GeckoEngine.Tests;

public class XRTests
{
    private const string Xr = "SDL.gpu.device.create.xr.";

    private static TestGame CreateXRGame(int frames)
    {
        SDL.SDL_SetHint("SDL_OPENXR_LIBRARY", Path.Combine(AppContext.BaseDirectory, "libopenxr_standin.so"));
        TestGame game = TestGame.Create(frames, new GeckoEngineConfig { UseOpenXR = true });
        game.Root.Add(new DrawableTestScene());
        return game;
    }

    [Fact]
    public void SessionGetsTheAppMetadataAndMirrorsEachRenderedFrame()
    {
        TestGame game = CreateXRGame(3);
        uint props = SDL.SDL_GetGlobalProperties();
        Assert.True(SDL.SDL_GetBooleanProperty(props, Xr + "enable", false));
        Assert.Equal((game.Metadata.AppName, game.Metadata.AppVersion, game.Metadata.EngineName, game.Metadata.EngineVersion),
            (SDL.SDL_GetStringProperty(props, Xr + "application.name", null), (int)SDL.SDL_GetNumberProperty(props, Xr + "application.version", 0),
                SDL.SDL_GetStringProperty(props, Xr + "engine.name", null), (int)SDL.SDL_GetNumberProperty(props, Xr + "engine.version", 0)));
        game.Run();

        Assert.Equal(XRManagerStatus.Running, game.XRStatus);
        string[] inOrder = ["XR Status updated to Idle", "XR Status updated to Running", "Session state changed to Ready",
            "Session state changed to Synchronized", "Session state changed to Visible", "Session state changed to Focused"];
        Assert.Equal(inOrder, inOrder.Where(game.Log.Contains).OrderBy(line => game.Log.IndexOf(line, StringComparison.Ordinal)));
        // The first frame (Synchronized) is not drawn at all; every later one is drawn to the window,
        // then again into the swapchain image the runtime handed out.
        Assert.Equal(2 * (game.Updates - 1), game.Passes.Count);
        for (int i = 0; i < game.Passes.Count; i += 2)
        {
            Assert.Null(game.Passes[i].Target);
            Assert.NotNull(game.Passes[i + 1].Target);
            Assert.Equal(game.Passes[i].Draws, game.Passes[i + 1].Draws);
        }
        Assert.Equal(3, game.Passes.Select(pass => pass.Target).Distinct().Count(target => target != null));
        // Exiting releases the manager, which turns XR off for later devices.
        Assert.False(SDL.SDL_GetBooleanProperty(props, Xr + "enable", true));
    }

    [Fact]
    public void WithoutVulkanTheGameRunsOnWithoutXR()
    {
        SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", "missing-vulkan.so");
        TestGame game = CreateXRGame(2);
        game.Run();
        SDL.SDL_SetHint("SDL_VULKAN_LIBRARY", null);

        Assert.Contains("[Warning] [FNA3D] Failed to initialize vulkan with OpenXR, will try again without...", game.Log);
        Assert.Equal(XRManagerStatus.Failed, game.XRStatus);
        Assert.Equal(2, game.Passes.Count);
        Assert.All(game.Passes, pass => Assert.Null(pass.Target));
    }
}
