/*
 * Draws rectangles by stretching the game's white pixel texture with an FNA SpriteBatch, using one
 * Begin and End pair per rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = System.Drawing.Color;
using Vector2 = System.Numerics.Vector2;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace GeckoEngine.Graphics.Rendering;

public class XnaRenderer(GeckoGame game, GraphicsDeviceManager graphics) : IRenderer
{
    private readonly SpriteBatch _spriteBatch = new(graphics.GraphicsDevice);

    public void DrawRectangle(Vector2 position, Vector2 size, Color color, float rotation)
    {
        // The white pixel is stretched over the rectangle and turned about its centre.
        Vector2 centre = position + size / 2;
        _spriteBatch.Begin();
        // An origin of (0.5,0.5) is the pixel's centre in texture space; for example, position
        // (10,20) and size (100,40) give a 100x40 quad centred at (60,40).
        _spriteBatch.Draw(game.WhitePixel.TextureXna, new XnaVector2(centre.X, centre.Y), null,
            new XnaColor(color.R, color.G, color.B, color.A), rotation,
            new XnaVector2(0.5f, 0.5f), new XnaVector2(size.X, size.Y), SpriteEffects.None, 0);
        _spriteBatch.End();
    }
}
