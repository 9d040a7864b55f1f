/*
 * Logs each startup step with the time the previous step took, and on Dispose logs the total time
 * since construction.
 */
using System.Diagnostics;
using NotEnoughLogs;

namespace GeckoEngine.Helpers;

public class StartupManager(Logger logger) : IDisposable
{
    private readonly Stopwatch _total = Stopwatch.StartNew();
    private readonly Stopwatch _step = Stopwatch.StartNew();

    public void Step(string name)
    {
        // The first call reports the time since construction.
        logger.LogInfo(GeckoCategory.Startup, $"{name} (previous step took {_step.ElapsedMilliseconds}ms)");
        _step.Restart();
    }

    public void Dispose() => logger.LogInfo(GeckoCategory.Startup, $"Startup took {_total.ElapsedMilliseconds}ms");
}
