/*
 * The states an XR manager can report, from off to running.
 */
namespace GeckoEngine.OpenXR;

public enum XRManagerStatus
{
    Off,
    Idle,
    Failed,
    Running,
}
