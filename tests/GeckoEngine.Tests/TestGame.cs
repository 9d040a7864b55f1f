/*
 * TestGame runs a GeckoGame for a frame count passed through FNA_STANDIN_FRAMES, with console
 * output redirected into a StringWriter exposed as Log. Each update runs AfterUpdate after the
 * base update and the counter increment, and each EndDraw records the render target together with
 * a copy of the device's draws.
 */
using GeckoEngine.Configuration;
using GeckoEngine.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The games share static hooks (SDL's and FNA's loggers), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeckoEngine.Tests;

public class TestGame(GeckoEngineConfig config, StringWriter log) : GeckoGame(config)
{
    public Action<TestGame> AfterUpdate;
    public int Updates;
    public readonly List<(RenderTarget2D Target, DrawCall[] Draws)> Passes = [];
    public string Log => log.ToString();

    public static TestGame Run(int frames, Action<TestGame> afterUpdate = null, GeckoEngineConfig config = null)
    {
        Environment.SetEnvironmentVariable("FNA_STANDIN_FRAMES", $"{frames}");
        StringWriter log = new();
        Console.SetOut(log);
        TestGame game = new(config ?? new GeckoEngineConfig(), log) { AfterUpdate = afterUpdate };
        game.Root.Add(new DrawableTestScene());
        game.Run();
        return game;
    }

    public void Reload() => LoadContent();

    protected override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        // The increment comes after base.Update, so work run inside base.Update still sees the
        // previous count.
        Updates++;
        AfterUpdate?.Invoke(this);
    }

    protected override void EndDraw()
    {
        base.EndDraw();
        // The draws are copied into a new array for each pass.
        Passes.Add((GraphicsDevice.RenderTarget, [..GraphicsDevice.Draws]));
    }
}
