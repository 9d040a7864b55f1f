/*
 * Plain fields that name and version the app and engine, which XRManager hands to SDL.
 */
namespace GeckoEngine;

public class AppMetadata
{
    public string AppName;
    public int AppVersion;
    public string AppIdentifier;

    public string EngineName;
    public int EngineVersion;
}
