using GeckoEngine.Drawables;
using GeckoEngine.Extensions;

namespace GeckoEngine.Screens;

/// <summary>A composite that swings between where it hangs and 400 units to the right of it, with game time.</summary>
public class MovingCompositeDrawable : CompositeDrawable
{
    public override void Update()
    {
        X = 200 * (1 + MathF.Sin((float)Dependencies.MustGet<GeckoGame>().GameTime.TotalGameTime.TotalSeconds));
        base.Update();
    }
}
