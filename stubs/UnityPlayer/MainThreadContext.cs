// Stand-in for the Unity player: its synchronization context, which queues `async` continuations and runs them on
// the main thread between frames, as Unity's UnitySynchronizationContext does.
using System.Collections.Concurrent;

namespace UnityPlayer;

public sealed class MainThreadContext : SynchronizationContext {
    private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> Queue = new();
    private readonly int MainThreadId = Environment.CurrentManagedThreadId;

    public bool IsEmpty => Queue.IsEmpty;

    public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));

    public override void Send(SendOrPostCallback d, object state) {
        if (Environment.CurrentManagedThreadId == MainThreadId) {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception error = null;
        Post(_ => {
            try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); }
        }, null);
        done.Wait();
        if (error != null) throw error;
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the continuations queued so far (those they queue wait for the next pump); answers how many ran.</summary>
    public int Pump(Action<Exception> onError) {
        int count = Queue.Count, ran = 0;
        while (ran < count && Queue.TryDequeue(out var item)) {
            ran++;
            try { item.Callback(item.State); } catch (Exception e) { onError(e); }
        }
        return ran;
    }
}
