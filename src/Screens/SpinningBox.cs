using GeckoEngine.Drawables.Shapes;
using GeckoEngine.Extensions;

namespace GeckoEngine.Screens;

/// <summary>A box that turns one radian a second of game time.</summary>
public class SpinningBox : Box
{
    public override void Update() =>
        Rotation = (float)Dependencies.MustGet<GeckoGame>().GameTime.TotalGameTime.TotalSeconds;
}
