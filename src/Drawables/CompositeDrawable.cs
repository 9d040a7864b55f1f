/*
 * Holds child drawables, makes itself their parent, and passes Update and Draw to them in the
 * order they were added.
 */
using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Drawables;

public class CompositeDrawable : Drawable
{
    private readonly List<Drawable> _children = [];

    public void Add(Drawable drawable)
    {
        // The child's position and dependency lookups now run through this node.
        drawable.Parent = this;
        _children.Add(drawable);
    }

    public override void Update()
    {
        for (int i = 0; i < _children.Count; i++)
            _children[i].Update();
    }

    public override void Draw(IRenderer renderer)
    {
        for (int i = 0; i < _children.Count; i++)
            _children[i].Draw(renderer);
    }
}
