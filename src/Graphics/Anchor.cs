namespace GeckoEngine.Graphics;

// The column is the value mod 3 and the row the value div 3, in halves of the size.
public enum Anchor
{
    TopLeft,
    TopCentre,
    TopRight,
    CentreLeft,
    Centre,
    CentreRight,
    BottomLeft,
    BottomCentre,
    BottomRight,
}
