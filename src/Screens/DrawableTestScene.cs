/*
 * A test scene of boxes that shows anchors and origins: a spinning box behind a centred red box, a
 * box in the bottom-right corner, and a moving group at the left centre. The group holds a box and
 * a spinning box 128 units below it. The scene fills its parent on every update and adds one more
 * box on the first update.
 */
using System.Drawing;
using System.Numerics;
using GeckoEngine.Dependencies;
using GeckoEngine.Drawables;
using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;
using GeckoEngine.Graphics;

namespace GeckoEngine.Screens;

public class DrawableTestScene : CompositeDrawable
{
    private bool firstUpdate = true;

    public DrawableTestScene()
    {
        Add(new SpinningBox
        {
            Width = 256, Height = 256,
            Color = Color.HotPink,

            Anchor = Anchor.Centre, Origin = Anchor.Centre,
        });
        Add(new Box
        {
            Width = 128, Height = 128,
            Color = Color.Red,

            Anchor = Anchor.Centre, Origin = Anchor.Centre,
        });
        Add(new Box()
        {
            Width = 128, Height = 128,
            Color = Color.MediumPurple,

            Anchor = Anchor.BottomRight, Origin = Anchor.BottomRight,
        });

        MovingCompositeDrawable rightBox = new MovingCompositeDrawable
        {
            Anchor = Anchor.CentreLeft, Origin = Anchor.Centre,
        };
        Add(rightBox);

        rightBox.Add(new Box()
        {
            Width = 128, Height = 128,
            Color = Color.Blue,
            Origin = Anchor.Centre
        });
        rightBox.Add(new SpinningBox
        {
            Width = 128, Height = 128,
            Color = Color.Red,
            Origin = Anchor.Centre,
            Y = 128
        });
    }

    public override void Update()
    {
        // Copied from the parent each tick, so the scene follows a resize.
        Position = Parent.Position;
        Size = Parent.Size;

        // The extra box takes its colour from the container, where GeckoGame's default is Fuchsia.
        // It is fetched on the first Update, when the scene already has a parent.
        if (firstUpdate)
        {
            firstUpdate = false;
            Add(new Box() { Size = new Vector2(128), Color = Dependencies.MustGet<ColourProvider>().Color });
        }

        base.Update();
    }
}
