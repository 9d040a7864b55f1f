using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Graphics.Textures;

/// <summary>Loads textures for the renderer it was made with.</summary>
public class TextureLoader(IRenderer renderer)
{
    private readonly IRenderer _renderer = renderer;
}
