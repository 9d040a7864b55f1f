/*
 * A box whose rotation equals total game seconds, so it turns one radian per second.
 */
using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;

namespace GeckoEngine.Screens;

public class SpinningBox : Box
{
    public override void Update() =>
        Rotation = (float)Dependencies.MustGet<GeckoGame>().GameTime.TotalGameTime.TotalSeconds;
}
