using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Drawables.Shapes;

/// <summary>A filled rectangle, turned by Rotation radians about its centre.</summary>
public class Box : Drawable
{
    public float Rotation;

    public override void Draw(IRenderer renderer) => renderer.DrawRectangle(DrawPosition, Size, Color, Rotation);
}
