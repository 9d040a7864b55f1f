/*
 * Holds the three startup switches that Program sets from command-line flags.
 */
namespace GeckoEngine.Configuration;

public class GeckoEngineConfig
{
    public bool UseMultithreading;
    public bool ShowLog;
    public bool UseOpenXR;
}
