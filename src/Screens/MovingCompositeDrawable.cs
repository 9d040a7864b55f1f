/*
 * Slides its children sideways: X swings between 0 and 400 with the sine of total game seconds.
 */
using GeckoEngine.Drawables;
using GeckoEngine.Extensions;

namespace GeckoEngine.Screens;

public class MovingCompositeDrawable : CompositeDrawable
{
    public override void Update()
    {
        X = 200 * (1 + MathF.Sin((float)Dependencies.MustGet<GeckoGame>().GameTime.TotalGameTime.TotalSeconds));
        base.Update();
    }
}
