namespace GeckoEngine.Graphics;

/// <summary>
/// A point of a rectangle: the column is the value mod 3 and the row the value div 3, each in
/// halves of the size.
/// </summary>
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
