/*
 * Wraps one colour for the dependency container; GeckoGame registers Fuchsia.
 */
using System.Drawing;

namespace GeckoEngine;

public class ColourProvider(Color color)
{
    public readonly Color Color = color;
}
