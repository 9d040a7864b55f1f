/*
 * The top of the tree: each update it resizes itself to the back buffer before its children
 * update, and dependency lookups it misses go to the game.
 */
using System.Numerics;
using GeckoEngine.Dependencies;
using Microsoft.Xna.Framework.Graphics;

namespace GeckoEngine.Drawables;

public class RootDrawable(GeckoGame game) : CompositeDrawable
{
    public override IStoresDependencyContainer ParentDependencyContainer => game;

    public override void Update()
    {
        PresentationParameters backBuffer = game.GraphicsDevice.PresentationParameters;
        Size = new Vector2(backBuffer.BackBufferWidth, backBuffer.BackBufferHeight);
        base.Update();
    }
}
