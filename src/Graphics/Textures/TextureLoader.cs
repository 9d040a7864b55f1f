/*
 * Stores the renderer given at construction in a private field.
 */
using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Graphics.Textures;

public class TextureLoader(IRenderer renderer)
{
    private readonly IRenderer _renderer = renderer;
}
