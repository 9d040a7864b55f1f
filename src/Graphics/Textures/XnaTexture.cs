/*
 * Wraps an FNA Texture2D created from RGBA bytes in FromRawBytes; the finalizer disposes that
 * texture once the wrapper is collected.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GeckoEngine.Graphics.Textures;

public class XnaTexture
{
    public Texture2D TextureXna { get; set; }

    public static XnaTexture FromRawBytes(GraphicsDevice device, ReadOnlySpan<byte> rgba, int width, int height)
    {
        Texture2D texture = new(device, width, height);
        texture.SetData(rgba.ToArray());
        return new XnaTexture { TextureXna = texture };
    }

    // An XnaTexture that nobody keeps releases its texture.
    ~XnaTexture() => TextureXna?.Dispose();
}
