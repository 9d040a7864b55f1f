using System.Drawing;
using System.Numerics;

namespace GeckoEngine.Graphics.Rendering;

public interface IRenderer
{
    /// <summary>Fills a rectangle given by its top-left corner, turned by rotation radians about its centre.</summary>
    void DrawRectangle(Vector2 position, Vector2 size, Color color, float rotation);
}
