// Stand-in for DOTween (DG.Tweening): tweens and sequences that reach their end values and fire their callbacks as the player ticks them.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    internal static class Easing {
        public static float Evaluate(Ease ease, float t) {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f, c4 = 2f * MathF.PI / 3f, c5 = 2f * MathF.PI / 4.5f;
            // Flash, InFlash, OutFlash and InOutFlash fall to the linear default here, whereas
            // DOTween makes them flash back and forth.
            return ease switch {
                Ease.InSine => 1f - MathF.Cos(t * MathF.PI / 2f),
                Ease.OutSine => MathF.Sin(t * MathF.PI / 2f),
                Ease.InOutSine => -(MathF.Cos(MathF.PI * t) - 1f) / 2f,
                Ease.InQuad => In(t, 2), Ease.OutQuad => Out(t, 2), Ease.InOutQuad => InOut(t, 2),
                Ease.InCubic => In(t, 3), Ease.OutCubic => Out(t, 3), Ease.InOutCubic => InOut(t, 3),
                Ease.InQuart => In(t, 4), Ease.OutQuart => Out(t, 4), Ease.InOutQuart => InOut(t, 4),
                Ease.InQuint => In(t, 5), Ease.OutQuint => Out(t, 5), Ease.InOutQuint => InOut(t, 5),
                Ease.InExpo => t == 0f ? 0f : MathF.Pow(2f, 10f * t - 10f),
                Ease.OutExpo => t == 1f ? 1f : 1f - MathF.Pow(2f, -10f * t),
                Ease.InOutExpo => t is 0f or 1f ? t : t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f,
                Ease.InCirc => 1f - MathF.Sqrt(1f - t * t),
                Ease.OutCirc => MathF.Sqrt(1f - (t - 1f) * (t - 1f)),
                Ease.InOutCirc => t < 0.5f ? (1f - MathF.Sqrt(1f - 4f * t * t)) / 2f : (MathF.Sqrt(1f - MathF.Pow(-2f * t + 2f, 2f)) + 1f) / 2f,
                Ease.InElastic => t is 0f or 1f ? t : -MathF.Pow(2f, 10f * t - 10f) * MathF.Sin((t * 10f - 10.75f) * c4),
                Ease.OutElastic => t is 0f or 1f ? t : MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * c4) + 1f,
                Ease.InOutElastic => t is 0f or 1f ? t : t < 0.5f
                    ? -(MathF.Pow(2f, 20f * t - 10f) * MathF.Sin((20f * t - 11.125f) * c5)) / 2f
                    : MathF.Pow(2f, -20f * t + 10f) * MathF.Sin((20f * t - 11.125f) * c5) / 2f + 1f,
                Ease.InBack => c3 * t * t * t - c1 * t * t,
                Ease.OutBack => 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f),
                Ease.InOutBack => t < 0.5f
                    ? MathF.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2) / 2f
                    : (MathF.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f,
                Ease.InBounce => 1f - OutBounce(1f - t),
                Ease.OutBounce => OutBounce(t),
                Ease.InOutBounce => t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f,
                _ => t,
            };
        }

        private static float In(float t, int p) => MathF.Pow(t, p);
        private static float Out(float t, int p) => 1f - MathF.Pow(1f - t, p);
        private static float InOut(float t, int p) => t < 0.5f ? MathF.Pow(2f, p - 1) * MathF.Pow(t, p) : 1f - MathF.Pow(-2f * t + 2f, p) / 2f;

        private static float OutBounce(float t) {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) return n1 * (t -= 1.5f / d1) * t + 0.75f;
            if (t < 2.5f / d1) return n1 * (t -= 2.25f / d1) * t + 0.9375f;
            return n1 * (t -= 2.625f / d1) * t + 0.984375f;
        }
    }

    /// <summary>A tween: after its delay it runs for its duration, then completes (OnComplete) and is killed (OnKill).</summary>
    public abstract class Tween {
        internal float Elapsed;
        internal float Delay;
        internal bool Started, Completed, Killed, Paused, InSequence, AutoKill = true, IndependentUpdate;
        internal Ease EaseType = Ease.OutQuad;
        internal TweenCallback onComplete, onKill, onUpdate, onStart, onPlay;
        private TaskCompletionSource<bool> Done;

        public float timeScale { get; set; } = 1f;
        public object target { get; set; }
        public object id { get; set; }
        public virtual float Duration(bool includeLoops = true) => 0f;

        internal Tween() => DOTween.Register(this);

        public bool IsActive() => !Killed;
        public bool IsPlaying() => !Killed && !Paused && !Completed;
        public bool IsComplete() => Completed;

        public void Play() => Paused = false;
        public void Pause() => Paused = true;
        public void TogglePause() => Paused = !Paused;

        public void Complete() {
            if (Killed || Completed) return;
            Goto(Delay + Duration(), true);
            if (AutoKill) Kill();
        }

        public void Kill(bool complete = false) {
            if (Killed) return;
            if (complete) Complete();
            if (Killed) return;
            Killed = true;
            DOTween.Unregister(this);
            OnKilled();
            onKill?.Invoke();
            Done?.TrySetResult(true);
        }

        internal virtual void OnKilled() { }

        /// <summary>Moves the tween to the given time since it began (delay included), firing its callbacks on the way.</summary>
        internal void Goto(float time, bool fire) {
            if (Killed || Completed) return;
            Elapsed = time;
            if (time < Delay) return;
            if (!Started) {
                Started = true;
                Begin();
                onStart?.Invoke();
                onPlay?.Invoke();
            }
            float duration = Duration();
            float local = Math.Min(time - Delay, duration);
            Apply(local, duration);
            onUpdate?.Invoke();
            if (time - Delay >= duration) {
                Completed = true;
                onComplete?.Invoke();
                Done?.TrySetResult(true);
            }
        }

        internal virtual void Begin() { }
        internal abstract void Apply(float time, float duration);

        internal void Advance(float delta) {
            if (Paused || Killed || Completed) return;
            Goto(Elapsed + delta * timeScale, true);
            if (Completed && AutoKill) Kill();
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitUntilDone(this);
        public CustomYieldInstruction WaitForKill() => new WaitUntilDone(this, kill: true);

        public Task AsyncWaitForCompletion() {
            if (Killed || Completed) return Task.CompletedTask;
            Done ??= new TaskCompletionSource<bool>();
            return Done.Task;
        }

        /// <summary>
        /// Finishes at completion as well as at kill, because the same task is resolved by both,
        /// whereas DOTween's version waits for the kill alone.
        /// </summary>
        public Task AsyncWaitForKill() => AsyncWaitForCompletion();

        private sealed class WaitUntilDone : CustomYieldInstruction {
            private readonly Tween Tween;
            private readonly bool Kill;
            public WaitUntilDone(Tween tween, bool kill = false) { Tween = tween; Kill = kill; }
            public override bool keepWaiting => Kill ? !Tween.Killed : !Tween.Killed && !Tween.Completed;
        }
    }

    /// <summary>A tween of one value from its start (read when the tween starts) to an end value.</summary>
    public class Tweener : Tween {
        private readonly float TweenDuration;
        private readonly Action Capture;
        private readonly Action<float> Set;
        private readonly Action Reverse;

        private Tweener(float duration, Action capture, Action<float> set, Action reverse) {
            TweenDuration = duration;
            Capture = capture;
            Set = set;
            Reverse = reverse;
        }

        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) {
            T start = default, end = endValue;
            bool captured = false;
            return new Tweener(duration,
                () => { if (!captured) { start = getter(); captured = true; } },
                p => setter(lerp(start, end, p)),
                () => {
                    var current = getter();
                    setter(end);
                    start = end;
                    end = current;
                    captured = true;
                });
        }

        public override float Duration(bool includeLoops = true) => TweenDuration;
        internal override void Begin() => Capture();
        internal override void Apply(float time, float duration) => Set(duration <= 0f ? 1f : Easing.Evaluate(EaseType, time / duration));
        internal void MakeFrom() => Reverse();
    }

    /// <summary>A timeline of tweens and callbacks.</summary>
    public sealed class Sequence : Tween {
        private readonly List<(float At, Tween Tween)> Items = new();
        private readonly List<(float At, TweenCallback Callback)> Callbacks = new();
        private readonly HashSet<int> Fired = new();
        private float LastAppendAt, Length;

        internal Sequence() => EaseType = Ease.Linear;

        public override float Duration(bool includeLoops = true) => Length;

        public Sequence Append(Tween t) => Insert(Length, t, append: true);
        public Sequence Join(Tween t) => Insert(LastAppendAt, t, append: false);
        public Sequence Insert(float atPosition, Tween t) => Insert(atPosition, t, append: false);
        public Sequence Prepend(Tween t) => Insert(0, t, append: false);

        public Sequence AppendInterval(float interval) {
            LastAppendAt = Length;
            Length += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(Length, callback);
        public Sequence JoinCallback(TweenCallback callback) => InsertCallback(LastAppendAt, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            Callbacks.Add((atPosition, callback));
            Length = Math.Max(Length, atPosition);
            return this;
        }

        private Sequence Insert(float at, Tween t, bool append) {
            DOTween.Unregister(t);
            t.InSequence = true;
            Items.Add((at, t));
            if (append) LastAppendAt = at;
            Length = Math.Max(Length, at + t.Delay + t.Duration());
            return this;
        }

        /// <summary>
        /// The sequence's own ease is never applied; time reaches the nested tweens unchanged,
        /// whereas DOTween eases a whole sequence's timeline by its SetEase.
        /// </summary>
        internal override void Apply(float time, float duration) {
            var events = Items.Select((item, i) => (item.At, Index: i, IsCallback: false))
                .Concat(Callbacks.Select((c, i) => (c.At, Index: i, IsCallback: true)))
                .OrderBy(e => e.At).ToList();
            foreach (var e in events) {
                if (e.IsCallback) {
                    if (e.At <= time && Fired.Add(e.Index)) Callbacks[e.Index].Callback?.Invoke();
                } else if (e.At <= time) {
                    Items[e.Index].Tween.Goto(time - e.At, true);
                }
            }
        }

        internal override void OnKilled() {
            foreach (var (_, t) in Items) t.Kill();
        }
    }

    /// <summary>The tween registry. The player calls <see cref="Tick()"/> once a frame (after Time.Advance).</summary>
    public static class DOTween {
        private static readonly List<Tween> Active = new();

        public static float timeScale { get; set; } = 1f;
        public static Ease defaultEaseType { get; set; } = Ease.OutQuad;

        internal static void Register(Tween t) => Active.Add(t);
        internal static void Unregister(Tween t) => Active.Remove(t);

        /// <summary>
        /// Does nothing and returns nothing, whereas DOTween's Init sets up its engine and returns
        /// settings that can be chained.
        /// </summary>
        public static void Init() { }
        public static Sequence Sequence() => new();

        /// <summary>Advances every playing tween by Time.deltaTime (Time.unscaledDeltaTime for SetUpdate(true) ones).</summary>
        public static void Tick() {
            foreach (var t in Active.ToList()) t.Advance((t.IndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale);
        }

        /// <summary>Advances every playing tween by the given seconds.</summary>
        public static void Tick(float deltaTime) {
            foreach (var t in Active.ToList()) t.Advance(deltaTime * timeScale);
        }

        public static int TotalPlayingTweens() => Active.Count(t => t.IsPlaying());
        public static int TotalActiveTweens() => Active.Count;

        /// <summary>
        /// Unlike DOTween, withCallbacks is ignored, so callbacks always fire, and every tween is
        /// also killed, even one set with SetAutoKill(false); the count takes in every tween
        /// handled across all rounds.
        /// </summary>
        public static int CompleteAll(bool withCallbacks = false) {
            int n = 0;
            // Completing can start new tweens from callbacks: repeat until none is left.
            for (int round = 0; round < 100 && Active.Count > 0; round++)
                foreach (var t in Active.ToList()) {
                    t.Complete();
                    if (t.IsActive()) t.Kill();
                    n++;
                }
            return n;
        }

        public static int KillAll(bool complete = false) {
            var all = Active.ToList();
            foreach (var t in all) t.Kill(complete);
            return all.Count;
        }

        public static int Kill(object targetOrId, bool complete = false) {
            var matches = Active.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList();
            foreach (var t in matches) t.Kill(complete);
            return matches.Count;
        }

        /// <summary>
        /// withCallbacks is ignored here, so callbacks always fire, unlike DOTween, where it
        /// decides whether a sequence's inner callbacks fire.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false) {
            var matches = Active.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList();
            foreach (var t in matches) t.Complete();
            return matches.Count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) =>
            Active.Any(t => (Equals(t.target, targetOrId) || Equals(t.id, targetOrId)) && (!alsoCheckIfIsPlaying || t.IsPlaying()));

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, (a, b, p) => (int)MathF.Round(a + (b - a) * p));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, Color.LerpUnclamped);
    }

    public static class DOVirtual {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
            float v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tweener Int(int from, int to, float duration, TweenCallback<int> onVirtualUpdate) {
            int v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tweener Vector2(Vector2 from, Vector2 to, float duration, TweenCallback<Vector2> onVirtualUpdate) {
            var v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tweener Vector3(Vector3 from, Vector3 to, float duration, TweenCallback<Vector3> onVirtualUpdate) {
            var v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tweener Color(Color from, Color to, float duration, TweenCallback<Color> onVirtualUpdate) {
            var v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Sequence().AppendInterval(delay).AppendCallback(callback).SetUpdate(ignoreTimeScale);

        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType) =>
            from + (to - from) * Easing.Evaluate(easeType, lifetimePercentage);
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.EaseType = ease == Ease.Unset ? DOTween.defaultEaseType : ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.Delay = delay; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.AutoKill = autoKillOnCompletion; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.IndependentUpdate = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T From<T>(this T t) where T : Tweener { t.MakeFrom(); return t; }
    }

    public static class ShortcutExtensions {
        private static T On<T>(T tween, object target) where T : Tween { tween.target = target; return tween; }

        /// <summary>
        /// snapping is ignored here, whereas DOTween rounds the tweened values to whole numbers
        /// when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            On(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            On(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), target);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            On(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        /// <summary>
        /// Here and in DOLocalRotate the mode is ignored and the euler angles are lerped component
        /// by component, whereas DOTween uses the mode to choose how the rotation travels, for
        /// instance never beyond 360 degrees with Fast.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            On(DOTween.To(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration), target);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            On(DOTween.To(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration), target);
        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        public static Tweener DOColor(this Material target, Color endValue, string property, float duration) =>
            On(DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration), target);
        public static Tweener DOFade(this Material target, float endValue, float duration) =>
            On(DOTween.To(() => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration), target);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            On(DOTween.To(() => target.volume, x => target.volume = x, endValue, duration), target);
    }
}
