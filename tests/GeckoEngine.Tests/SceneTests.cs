using System.Drawing;
using System.Numerics;
using GeckoEngine.Drawables;
using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;
using GeckoEngine.Graphics.Textures;
using GeckoEngine.Screens;
using Xunit;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace GeckoEngine.Tests;

public class SceneTests
{
    [Fact]
    public void TestSceneIsDrawnInOrderAndFollowsAResize()
    {
        TestGame game = TestGame.Create(3);
        game.Root.Add(new DrawableTestScene());
        game.AfterUpdate = g => { if (g.Updates == 2) g.Window.Resize(1024, 768); };
        game.Run();

        var first = game.Passes[0].Draws;
        // Each frame starts from a cleared back buffer and draws with the white pixel.
        Assert.All(game.Passes, pass => Assert.Equal(6, pass.Draws.Length));
        Assert.All(first, draw => Assert.Same(game.WhitePixel.TextureXna, draw.Texture));
        Assert.Equal(new[] { Color.HotPink, Color.Red, Color.MediumPurple, Color.Blue, Color.Red, Color.Fuchsia }.Select(c => (c.R, c.G, c.B)),
            first.Select(draw => (draw.Color.R, draw.Color.G, draw.Color.B)));
        Assert.Equal(new Rectangle(272, 112, 256, 256), first[0].Bounds);
        Assert.Equal(new Rectangle(336, 176, 128, 128), first[1].Bounds);
        Assert.Equal(new Rectangle(672, 352, 128, 128), first[2].Bounds);
        Assert.Equal(new Rectangle(0, 0, 128, 128), first[5].Bounds);
        // The moving composite hangs from the left edge's centre: the blue box is centred on it and
        // the spinning red box is 128 below.
        Assert.Equal(240 - 64, first[3].Bounds.Y);
        Assert.Equal(first[3].Bounds with { Y = 240 + 64 }, first[4].Bounds);
        // Game time turns the spinning boxes and moves the composite.
        var last = game.Passes[^1].Draws;
        Assert.NotEqual(first[0].Rotation, last[0].Rotation);
        Assert.NotEqual(first[3].Bounds.X, last[3].Bounds.X);

        Assert.Contains("[Debug] [Window] Window size changed to Rectangle { X = 0, Y = 0, Width = 1024, Height = 768 }", game.Log);
        Assert.Equal((1024, 768), (game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight));
        Assert.Equal(new Vector2(1024, 768), game.Root.Size);
        Assert.Equal(new Rectangle(896, 640, 128, 128), last[2].Bounds);
    }

    [Fact]
    public void DependenciesResolveThroughParentsUpToTheGame()
    {
        TestGame game = TestGame.Create(1);
        CompositeDrawable parent = new();
        Box box = new();
        parent.Add(box);
        Assert.Throws<InvalidOperationException>(() => box.Dependencies.MustGet<GeckoGame>());

        game.Root.Add(parent);
        Assert.Same(game, box.Dependencies.MustGet<GeckoGame>());
        Assert.Throws<InvalidOperationException>(() => game.Dependencies.Add(new ColourProvider(Color.Red)));
        // The nearest container wins, until its entry is removed.
        parent.Dependencies.Add(new ColourProvider(Color.Red));
        Assert.Equal(Color.Red, box.Dependencies.MustGet<ColourProvider>().Color);
        parent.Dependencies.Remove<ColourProvider>();
        Assert.False(parent.Dependencies.Contains<ColourProvider>());
        Assert.Equal(Color.Fuchsia, box.Dependencies.MustGet<ColourProvider>().Color);
        game.Dispose();
    }

    [Fact]
    public void ReloadKeepsTheWhitePixelAndReplacesTheTextureLoader()
    {
        TestGame game = TestGame.Create(2);
        (XnaTexture, object, TextureLoader) before = default;
        game.AfterUpdate = g =>
        {
            if (g.Updates != 1) return;
            before = (g.WhitePixel, g.WhitePixel.TextureXna, g.Dependencies.MustGet<TextureLoader>());
            g.Reload();
        };
        game.Run();

        var texture = game.WhitePixel.TextureXna;
        byte[] rgba = new byte[4];
        texture.GetData(rgba);
        Assert.Equal((1, 1, 0xFFFFFFFF), (texture.Width, texture.Height, BitConverter.ToUInt32(rgba)));
        Assert.Same(before.Item1, game.WhitePixel);
        Assert.NotSame(before.Item2, texture);
        Assert.NotSame(before.Item3, game.Dependencies.MustGet<TextureLoader>());
        // Exiting unloads the content.
        Assert.True(texture.IsDisposed);
    }
}
