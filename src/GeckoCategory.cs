/*
 * Categories that tag log messages, such as each startup step.
 */
namespace GeckoEngine;

public enum GeckoCategory
{
    Startup,
    OpenXR,
    FNA3D,
    SDL,
    Update,
    Window,
}
