/*
 * The drawing backend for drawables; XnaRenderer draws through an FNA sprite batch.
 */
using System.Drawing;
using System.Numerics;

namespace GeckoEngine.Graphics.Rendering;

public interface IRenderer
{
    void DrawRectangle(Vector2 position, Vector2 size, Color color, float rotation);
}
