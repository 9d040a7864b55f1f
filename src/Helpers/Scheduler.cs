using System.Collections.Concurrent;

namespace GeckoEngine.Helpers;

/// <summary>
/// Queues work from any thread and runs it on the thread that calls Update.
/// </summary>
public class Scheduler
{
    private readonly ConcurrentQueue<Action> _queue = new();

    public void Schedule(Action action) => _queue.Enqueue(action);

    public void Update()
    {
        // Only what was queued before this call runs now; work that queues more waits for the next.
        for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out Action action); count--)
            action();
    }
}
