/*
 * Draws a filled rectangle at its computed position, turned by Rotation.
 */
using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Drawables.Shapes;

public class Box : Drawable
{
    public float Rotation;

    public override void Draw(IRenderer renderer) => renderer.DrawRectangle(DrawPosition, Size, Color, Rotation);
}
