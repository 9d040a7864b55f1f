using System.Collections.Concurrent;

namespace GeckoEngine.Helpers;

public class Scheduler
{
    private readonly ConcurrentQueue<Action> _queue = new();

    public void Schedule(Action action) => _queue.Enqueue(action);

    public void Update()
    {
        // Work queued by queued work waits for the next call.
        for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out Action action); count--)
            action();
    }
}
