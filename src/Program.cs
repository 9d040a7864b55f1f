/*
 * The entry point builds the game from three command-line flags, adds the test scene to the root,
 * then runs it.
 */
using GeckoEngine;
using GeckoEngine.Configuration;
using GeckoEngine.Screens;

GeckoGame game = new(new GeckoEngineConfig
{
    UseMultithreading = args.Contains("--multithreaded"),
    UseOpenXR = args.Contains("--openxr"),
    ShowLog = args.Contains("--show-log"),
});
game.Root.Add(new DrawableTestScene());
game.Run();
