// Stand-in for UnityEngine's coroutines and yield instructions, run by a runner the player ticks each frame.
using System.Collections;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float Seconds;
    public WaitForSeconds(float seconds) => Seconds = seconds;
}

public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
    private readonly float Until;
    public WaitForSecondsRealtime(float time) => Until = Time.unscaledTime + time;
    public override bool keepWaiting => Time.unscaledTime < Until;
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

/// <summary>
/// Nothing in this runner waits for a fixed step: a coroutine yielding this resumes at the next
/// Tick just as for yield null, while Unity resumes it after the next FixedUpdate.
/// </summary>
public sealed class WaitForFixedUpdate : YieldInstruction { }

public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
}

public sealed class WaitUntil : CustomYieldInstruction {
    private readonly Func<bool> Predicate;
    public WaitUntil(Func<bool> predicate) => Predicate = predicate;
    public override bool keepWaiting => !Predicate();
}

public sealed class WaitWhile : CustomYieldInstruction {
    private readonly Func<bool> Predicate;
    public WaitWhile(Func<bool> predicate) => Predicate = predicate;
    public override bool keepWaiting => Predicate();
}

public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour Owner;
    internal readonly IEnumerator Routine;
    internal readonly Stack<IEnumerator> Stack = new();
    internal object Waiting;
    internal float WaitUntilTime;
    internal bool Done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
        Owner = owner;
        Routine = routine;
        Stack.Push(routine);
    }
}

/// <summary>Runs coroutines: the player calls <see cref="Tick"/> after Update each frame and <see cref="TickEndOfFrame"/> at the frame's end.</summary>
public static class Coroutines {
    private static readonly List<Coroutine> Running = new();

    public static int Count => Running.Count;

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
        var c = new Coroutine(owner, routine);
        Running.Add(c);
        Step(c);
        return c;
    }

    internal static void Stop(Coroutine c) {
        if (c == null) return;
        c.Done = true;
        Running.Remove(c);
    }

    internal static void Stop(MonoBehaviour owner, IEnumerator routine) {
        foreach (var c in Running.Where(c => c.Owner == (object)owner && c.Routine == routine).ToList()) Stop(c);
    }

    internal static void StopAll(MonoBehaviour owner) {
        foreach (var c in Running.Where(c => c.Owner == (object)owner).ToList()) Stop(c);
    }

    /// <summary>Resumes every coroutine whose wait is over (yield null, WaitForSeconds, WaitUntil, nested routines...).</summary>
    public static void Tick() => Resume(endOfFrame: false);

    /// <summary>Resumes the coroutines waiting on WaitForEndOfFrame.</summary>
    public static void TickEndOfFrame() => Resume(endOfFrame: true);

    private static void Resume(bool endOfFrame) {
        foreach (var c in Running.ToList()) {
            if (c.Done) continue;
            if (c.Owner is not null && (c.Owner.IsDestroyed || !c.Owner.gameObject.activeInHierarchy)) {
                Stop(c);
                continue;
            }
            if (c.Waiting is WaitForEndOfFrame != endOfFrame) continue;
            if (IsWaiting(c)) continue;
            Step(c);
        }
    }

    /// <summary>
    /// A yielded Task holds the coroutine here until it completes; Unity has no rule for Task and
    /// resumes after one frame, as it does for any other unknown object.
    /// </summary>
    private static bool IsWaiting(Coroutine c) => c.Waiting switch {
        WaitForSeconds => Time.time < c.WaitUntilTime,
        CustomYieldInstruction y => y.keepWaiting,
        Coroutine other => !other.Done,
        Task t => !t.IsCompleted,
        _ => false,
    };

    private static void Step(Coroutine c) {
        while (c.Stack.Count > 0) {
            var top = c.Stack.Peek();
            bool moved;
            try {
                moved = top.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e);
                Stop(c);
                return;
            }
            if (!moved) {
                c.Stack.Pop();
                continue;
            }
            var current = top.Current;
            c.Waiting = current;
            switch (current) {
                case WaitForSeconds w:
                    c.WaitUntilTime = Time.time + w.Seconds;
                    return;
                case CustomYieldInstruction y:
                    if (y.keepWaiting) return;
                    continue;
                case IEnumerator nested:
                    c.Stack.Push(nested);
                    continue;
                case Coroutine other:
                    if (!other.Done) return;
                    continue;
                default:
                    return;
            }
        }
        c.Done = true;
        Running.Remove(c);
    }
}
