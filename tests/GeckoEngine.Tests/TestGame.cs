using GeckoEngine.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The games share static hooks (SDL's log callback, FNA's logger), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeckoEngine.Tests;

/// <summary>A game that lets a test act after each update and see its log and each drawn pass.</summary>
public class TestGame(GeckoEngineConfig config, StringWriter log) : GeckoGame(config)
{
    public Action<TestGame> AfterUpdate;
    public int Updates;
    public readonly List<(RenderTarget2D Target, DrawCall[] Draws)> Passes = [];
    public string Log => log.ToString();

    /// <summary>Makes a game whose window closes after the given number of frames.</summary>
    public static TestGame Create(int frames, GeckoEngineConfig config = null)
    {
        Environment.SetEnvironmentVariable("FNA_STANDIN_FRAMES", $"{frames}");
        StringWriter log = new();
        Console.SetOut(log);
        return new TestGame(config ?? new GeckoEngineConfig(), log);
    }

    public void Reload() => LoadContent();

    protected override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        Updates++;
        AfterUpdate?.Invoke(this);
    }

    protected override void EndDraw()
    {
        base.EndDraw();
        Passes.Add((GraphicsDevice.RenderTarget, [..GraphicsDevice.Draws]));
    }
}
