/*
 * A node with position, size, colour and anchoring that works out its top-left draw point from its
 * parent chain and owns a dependency container whose misses go to its parent. Update and Draw do
 * nothing unless overridden.
 */
using System.Drawing;
using System.Numerics;
using GeckoEngine.Dependencies;
using GeckoEngine.Dependencies.Containers;
using GeckoEngine.Graphics;
using GeckoEngine.Graphics.Rendering;

namespace GeckoEngine.Drawables;

public class Drawable : IStoresDependencyContainer
{
    public Vector2 Position;
    public Vector2 Size;
    public Color Color = Color.White;

    // The point of the parent this hangs from, and its own point placed there (offset by Position).
    public Anchor Anchor = Anchor.TopLeft;
    public Anchor Origin = Anchor.TopLeft;

    public CompositeDrawable Parent { get; internal set; }

    public IDependencyContainer Dependencies { get; }
    public virtual IStoresDependencyContainer ParentDependencyContainer => Parent;

    public Drawable() => Dependencies = new DependencyContainer(this);

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Width { get => Size.X; set => Size.X = value; }
    public float Height { get => Size.Y; set => Size.Y = value; }

    /// <summary>
    /// Recomputed through every ancestor on each read; for example, a 100x50 child with Anchor and
    /// Origin Centre and Position (10,0), under an 800x480 root at (0,0), gives
    /// (400,240)+(10,0)-(50,25) = (360,215).
    /// </summary>
    public Vector2 DrawPosition => Parent == null
        ? Position - PointOf(Origin, Size)
        : Parent.DrawPosition + PointOf(Anchor, Parent.Size) + Position - PointOf(Origin, Size);

    private static Vector2 PointOf(Anchor anchor, Vector2 size) =>
        new Vector2((int)anchor % 3, (int)anchor / 3) * size / 2;

    public virtual void Update() { }

    public virtual void Draw(IRenderer renderer) { }
}
