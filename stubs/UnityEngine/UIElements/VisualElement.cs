// Stand-in for UnityEngine.UIElements' element tree, events, queries, scheduler and panel.
using System.Collections;

namespace UnityEngine.UIElements;

public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }
public enum PickingMode { Position = 0, Ignore = 1 }
[Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

public delegate void EventCallback<in TEventType>(TEventType evt);

public interface IEventHandler {
    void SendEvent(EventBase e);
}

public abstract class EventBase : IDisposable {
    public IEventHandler target { get; set; }
    public IEventHandler currentTarget { get; internal set; }
    public long timestamp { get; } = (long)(Time.unscaledTime * 1000);
    public bool isPropagationStopped { get; private set; }
    public bool isImmediatePropagationStopped { get; private set; }
    public bool isDefaultPrevented { get; private set; }
    public virtual bool bubbles => true;
    public virtual bool tricklesDown => true;
    internal virtual bool IsInput => false;
    public void StopPropagation() => isPropagationStopped = true;
    public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
    public void PreventDefault() => isDefaultPrevented = true;
    public void Dispose() { }
}

public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() {
    /// <summary>
    /// Always allocates a new event, and Dispose does nothing. Unity hands events out from a pool
    /// and returns them to it on Dispose.
    /// </summary>
    public static T GetPooled() => new();
}

public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new() {
    public Vector2 mousePosition { get; set; }
    public Vector2 localMousePosition { get; set; }
    public Vector2 mouseDelta { get; set; }
    public int button { get; set; }
    public int clickCount { get; set; }
    public EventModifiers modifiers { get; set; }
    internal override bool IsInput => true;
    public Vector2 position => mousePosition;
    public Vector2 localPosition => localMousePosition;
    public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
    public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
    public bool altKey => (modifiers & EventModifiers.Alt) != 0;

    /// <summary>
    /// localMousePosition gets the same point as mousePosition here. Unity converts it into the
    /// space of the element currently handling the event.
    /// </summary>
    public static T GetPooled(Vector2 position, int button, int clickCount, Vector2 delta, EventModifiers modifiers = EventModifiers.None) =>
        new() { mousePosition = position, localMousePosition = position, button = button, clickCount = clickCount, mouseDelta = delta, modifiers = modifiers };
}

public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
public sealed class MouseEnterEvent : MouseEventBase<MouseEnterEvent> { public override bool bubbles => false; }
public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { public override bool bubbles => false; }
public sealed class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
public sealed class MouseOutEvent : MouseEventBase<MouseOutEvent> { }
public sealed class WheelEvent : MouseEventBase<WheelEvent> { public Vector3 delta => mouseDelta; }
public sealed class ClickEvent : MouseEventBase<ClickEvent> { }
public sealed class PointerDownEvent : MouseEventBase<PointerDownEvent> { }
public sealed class PointerUpEvent : MouseEventBase<PointerUpEvent> { }
public sealed class PointerMoveEvent : MouseEventBase<PointerMoveEvent> { }
public sealed class PointerEnterEvent : MouseEventBase<PointerEnterEvent> { public override bool bubbles => false; }
public sealed class PointerLeaveEvent : MouseEventBase<PointerLeaveEvent> { public override bool bubbles => false; }
public sealed class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent> { public override bool bubbles => false; }
public sealed class MouseCaptureOutEvent : EventBase<MouseCaptureOutEvent> { public override bool bubbles => false; }

public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new() {
    public KeyCode keyCode { get; set; }
    public char character { get; set; }
    public EventModifiers modifiers { get; set; }
    internal override bool IsInput => true;
    public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
    public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
    public bool altKey => (modifiers & EventModifiers.Alt) != 0;
    public bool commandKey => (modifiers & EventModifiers.Command) != 0;
    public bool actionKey => ctrlKey || commandKey;

    public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers) => new() { character = c, keyCode = keyCode, modifiers = modifiers };
}

public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>> {
    public T previousValue { get; set; }
    public T newValue { get; set; }
    public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new() { previousValue = previousValue, newValue = newValue };
}

public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent> {
    public override bool bubbles => false;
    public override bool tricklesDown => false;
    public Rect oldRect { get; set; }
    public Rect newRect { get; set; }
}

public sealed class AttachToPanelEvent : EventBase<AttachToPanelEvent> { public override bool bubbles => false; public override bool tricklesDown => false; }
public sealed class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { public override bool bubbles => false; public override bool tricklesDown => false; }
public sealed class FocusEvent : EventBase<FocusEvent> { public override bool bubbles => false; }
public sealed class BlurEvent : EventBase<BlurEvent> { public override bool bubbles => false; }

public interface IManipulator {
    VisualElement target { get; set; }
}

public abstract class Manipulator : IManipulator {
    private VisualElement Target;

    public VisualElement target {
        get => Target;
        set {
            if (Target != null) UnregisterCallbacksFromTarget();
            Target = value;
            if (Target != null) RegisterCallbacksOnTarget();
        }
    }

    protected abstract void RegisterCallbacksOnTarget();
    protected abstract void UnregisterCallbacksFromTarget();
}

public abstract class MouseManipulator : Manipulator { }

public class Clickable : Manipulator {
    public event Action clicked;
    public event Action<EventBase> clickedWithEventInfo;
    public Clickable(Action handler) => clicked = handler;
    /// <summary>
    /// Reacts to ClickEvent alone. Unity's Clickable tracks pointer down and up itself and captures
    /// the pointer while it is pressed.
    /// </summary>
    protected override void RegisterCallbacksOnTarget() => target.RegisterCallback<ClickEvent>(OnClick);
    protected override void UnregisterCallbacksFromTarget() => target.UnregisterCallback<ClickEvent>(OnClick);

    private void OnClick(ClickEvent evt) {
        clicked?.Invoke();
        clickedWithEventInfo?.Invoke(evt);
    }
}

public static class MouseCaptureController {
    private static IEventHandler Captured;
    public static bool IsMouseCaptured() => Captured != null;
    public static bool HasMouseCapture(IEventHandler handler) => Captured == handler;
    public static void CaptureMouse(IEventHandler handler) => Captured = handler;

    public static void ReleaseMouse(IEventHandler handler) {
        if (Captured != handler) return;
        Captured = null;
        handler.SendEvent(MouseCaptureOutEvent.GetPooled());
    }

    public static void ReleaseMouse() => Captured = null;
}

public struct TimerState {
    public long start;
    public long now;
    public long deltaTime => now - start;
}

public interface IVisualElementScheduledItem {
    VisualElement element { get; }
    bool isActive { get; }
    void Resume();
    void Pause();
    void ExecuteLater(long delayMs);
    IVisualElementScheduledItem StartingIn(long delayMs);
    IVisualElementScheduledItem Every(long intervalMs);
    IVisualElementScheduledItem Until(Func<bool> stopCondition);
    IVisualElementScheduledItem ForDuration(long durationMs);
}

public interface IVisualElementScheduler {
    IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
    IVisualElementScheduledItem Execute(Action updateEvent);
}

/// <summary>Runs scheduled items (schedule.Execute): the player calls <see cref="Tick"/> once a frame. Time is Time.unscaledTime in ms.</summary>
public static class Scheduler {
    private static readonly List<ScheduledItem> Items = new();
    private static readonly List<VisualElement> GeometryPending = new();

    public static long Now => (long)(Time.unscaledTime * 1000);

    internal static void Add(ScheduledItem item) {
        if (!Items.Contains(item)) Items.Add(item);
    }

    internal static void Remove(ScheduledItem item) => Items.Remove(item);

    internal static void GeometryChanged(VisualElement element) {
        if (!GeometryPending.Contains(element)) GeometryPending.Add(element);
    }

    /// <summary>Runs the items that are due on elements attached to a panel, then sends the pending GeometryChangedEvents.</summary>
    public static void Tick() {
        long now = Now;
        foreach (var item in Items.ToList()) {
            if (item.element.panel == null || now < item.NextRun) continue;
            if (item.StopCondition?.Invoke() == true) {
                item.Pause();
                continue;
            }
            item.Run(now);
        }
        var pending = GeometryPending.ToList();
        GeometryPending.Clear();
        foreach (var e in pending) {
            if (e.panel == null) continue;
            // oldRect and newRect are the same inline-style box, and an element is queued only
            // when it attaches to a panel. Unity sends this event after layout whenever the rect
            // changes, with the real previous rect.
            var r = e.layout;
            using var evt = GeometryChangedEvent.GetPooled();
            evt.oldRect = r;
            evt.newRect = r;
            e.SendEvent(evt);
        }
    }
}

internal sealed class ScheduledItem : IVisualElementScheduledItem {
    private readonly Action<TimerState> Callback;
    private long Interval = -1, Start, LastRun, EndTime = long.MaxValue;
    internal long NextRun;
    internal Func<bool> StopCondition;

    public ScheduledItem(VisualElement element, Action<TimerState> callback) {
        this.element = element;
        Callback = callback;
        Start = LastRun = NextRun = Scheduler.Now;
        isActive = true;
        Scheduler.Add(this);
    }

    public VisualElement element { get; }
    public bool isActive { get; private set; }

    public void Resume() {
        isActive = true;
        Scheduler.Add(this);
    }

    public void Pause() {
        isActive = false;
        Scheduler.Remove(this);
    }

    public void ExecuteLater(long delayMs) {
        NextRun = Scheduler.Now + delayMs;
        Resume();
    }

    public IVisualElementScheduledItem StartingIn(long delayMs) {
        NextRun = Scheduler.Now + delayMs;
        return this;
    }

    public IVisualElementScheduledItem Every(long intervalMs) {
        Interval = intervalMs;
        return this;
    }

    public IVisualElementScheduledItem Until(Func<bool> stopCondition) {
        StopCondition = stopCondition;
        return this;
    }

    public IVisualElementScheduledItem ForDuration(long durationMs) {
        EndTime = Start + durationMs;
        return this;
    }

    internal void Run(long now) {
        var state = new TimerState { start = LastRun, now = now };
        LastRun = now;
        if (Interval >= 0 && now < EndTime) NextRun = now + Math.Max(Interval, 1);
        else Pause();
        Callback(state);
    }
}

internal sealed class ElementScheduler : IVisualElementScheduler {
    private readonly VisualElement Element;
    public ElementScheduler(VisualElement element) => Element = element;
    public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent) => new ScheduledItem(Element, timerUpdateEvent);
    public IVisualElementScheduledItem Execute(Action updateEvent) => new ScheduledItem(Element, _ => updateEvent());
}

public interface ITransform {
    Vector3 position { get; set; }
    Quaternion rotation { get; set; }
    Vector3 scale { get; set; }
}

internal sealed class ElementTransform : ITransform {
    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    public Vector3 scale { get; set; } = Vector3.one;
}

public class FocusController {
    public Focusable focusedElement { get; internal set; }
}

public interface IPanel {
    VisualElement visualTree { get; }
    FocusController focusController { get; }
    VisualElement Pick(Vector2 point);
}

/// <summary>A panel (what a UIDocument draws into). With no layout, Pick answers the element the player put the pointer
/// over, or, once it is hidden, the nearest shown element that held it.</summary>
public sealed class Panel : IPanel {
    /// <summary>The element under the pointer, set by the player (null: the pointer is over no UI).</summary>
    public static VisualElement PointerOver { get; set; }

    internal Panel(VisualElement root) {
        visualTree = root;
        root.OwnPanel = this;
    }

    public VisualElement visualTree { get; }
    public FocusController focusController { get; } = new();

    public VisualElement Pick(Vector2 point) {
        var e = PointerOver;
        while (e != null && !e.IsShown) e = e.parent;
        return e != null && e.panel == this ? e : null;
    }
}

public static class RuntimePanelUtils {
    /// <summary>
    /// Returns the point unchanged, while Unity flips the y axis and applies the panel's scaling.
    /// </summary>
    public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;
}

public class Focusable {
    /// <summary>
    /// Defaults to true here. A plain VisualElement in Unity starts with focusable false.
    /// </summary>
    public bool focusable { get; set; } = true;
    public int tabIndex { get; set; }
    public virtual void Focus() { }
    public virtual void Blur() { }
}

public interface IVisualElementStyleSheetSet {
    void Add(StyleSheet styleSheet);
    bool Remove(StyleSheet styleSheet);
    bool Contains(StyleSheet styleSheet);
    int count { get; }
}

internal sealed class StyleSheetSet : IVisualElementStyleSheetSet {
    private readonly List<StyleSheet> Sheets = new();
    public void Add(StyleSheet styleSheet) { if (!Sheets.Contains(styleSheet)) Sheets.Add(styleSheet); }
    public bool Remove(StyleSheet styleSheet) => Sheets.Remove(styleSheet);
    public bool Contains(StyleSheet styleSheet) => Sheets.Contains(styleSheet);
    public int count => Sheets.Count;
}

public class VisualElement : Focusable, IEventHandler, IEnumerable<VisualElement> {
    public enum MeasureMode { Undefined = 0, Exactly = 1, AtMost = 2 }

    private readonly List<VisualElement> Kids = new();
    private readonly List<string> Classes = new();
    private readonly List<(Type Type, Delegate Callback, Action<EventBase> Run, TrickleDown Phase, bool Once)> Callbacks = new();
    private readonly InlineStyle InlineStyle = new();
    private IVisualElementScheduler Schedule;
    private bool EnabledSelf = true;
    internal Panel OwnPanel;

    public VisualElement() {
        resolvedStyle = new ResolvedStyle(this);
    }

    public string name { get; set; } = "";
    public object userData { get; set; }
    public string tooltip { get; set; } = "";
    public string viewDataKey { get; set; }
    public PickingMode pickingMode { get; set; }
    public IStyle style => InlineStyle;
    public IResolvedStyle resolvedStyle { get; }
    public IVisualElementStyleSheetSet styleSheets { get; } = new StyleSheetSet();
    public ITransform transform { get; } = new ElementTransform();
    public IVisualElementScheduler schedule => Schedule ??= new ElementScheduler(this);
    public VisualElement parent { get; private set; }
    public virtual VisualElement contentContainer => this;
    public IPanel panel => OwnPanel ?? parent?.panel;
    public int childCount => contentContainer == this ? Kids.Count : contentContainer.childCount;
    public VisualElement this[int index] => contentContainer == this ? Kids[index] : contentContainer[index];
    public IEnumerable<VisualElement> Children() => contentContainer == this ? Kids.ToList() : contentContainer.Children();
    public IEnumerator<VisualElement> GetEnumerator() => Children().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The element's box from its inline left/top/width/height (there is no layout engine): NaN sizes count as 0.</summary>
    public Rect layout {
        get {
            float w = resolvedStyle.width, h = resolvedStyle.height;
            return new Rect(resolvedStyle.left, resolvedStyle.top, float.IsNaN(w) ? 0 : w, float.IsNaN(h) ? 0 : h);
        }
    }

    /// <summary>
    /// Sums layout positions up the parent chain and ignores transform. Unity also applies each
    /// element's transform.
    /// </summary>
    public Rect worldBound {
        get {
            var r = layout;
            var p = parent?.worldBound.position ?? Vector2.zero;
            return new Rect(r.x + p.x, r.y + p.y, r.width, r.height);
        }
    }

    public Rect localBound => layout;
    /// <summary>
    /// Padding and border are not subtracted here as they are in Unity, so this is the full layout
    /// size.
    /// </summary>
    public Rect contentRect => new(0, 0, layout.width, layout.height);

    public bool visible {
        get => resolvedStyle.visibility == Visibility.Visible;
        set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>Displayed and visible, and so are all its ancestors.</summary>
    public bool IsShown => resolvedStyle.display == DisplayStyle.Flex && visible && (parent == null || parent.IsShown);

    public bool enabledSelf => EnabledSelf;
    public bool enabledInHierarchy => EnabledSelf && (parent == null || parent.enabledInHierarchy);

    public void SetEnabled(bool value) {
        EnabledSelf = value;
        EnableInClassList("unity-disabled", !value);
    }

    // Class list
    public void AddToClassList(string className) { if (!Classes.Contains(className)) Classes.Add(className); }
    public void RemoveFromClassList(string className) => Classes.Remove(className);
    public bool ClassListContains(string className) => Classes.Contains(className);
    public void ClearClassList() => Classes.Clear();
    public IEnumerable<string> GetClasses() => Classes.ToList();
    public void ToggleInClassList(string className) => EnableInClassList(className, !ClassListContains(className));

    public void EnableInClassList(string className, bool enable) {
        if (enable) AddToClassList(className);
        else RemoveFromClassList(className);
    }

    // Hierarchy
    public void Add(VisualElement child) => Insert(childCount, child);

    public void Insert(int index, VisualElement child) {
        if (contentContainer != this) {
            contentContainer.Insert(index, child);
            return;
        }
        bool wasInPanel = child.panel != null;
        if (child.parent == this && Kids.IndexOf(child) < index) index--;
        child.parent?.Kids.Remove(child);
        child.parent = this;
        // An index past the end is clamped, so the child is appended. Unity throws
        // ArgumentOutOfRangeException for an index outside 0..childCount.
        Kids.Insert(Math.Min(index, Kids.Count), child);
        if (panel != null && !wasInPanel) child.Propagate<AttachToPanelEvent>();
    }

    public void Remove(VisualElement child) {
        if (contentContainer != this) {
            contentContainer.Remove(child);
            return;
        }
        if (child.parent != this) throw new ArgumentException("This VisualElement is not my child");
        bool wasInPanel = child.panel != null;
        Kids.Remove(child);
        child.parent = null;
        if (wasInPanel) child.Propagate<DetachFromPanelEvent>();
    }

    internal void InsertHierarchy(VisualElement child) {
        child.parent = this;
        Kids.Add(child);
    }

    public void RemoveAt(int index) => Remove(this[index]);

    public void Clear() {
        foreach (var child in Children().ToList()) Remove(child);
    }

    public void RemoveFromHierarchy() => parent?.RemoveChild(this);

    private void RemoveChild(VisualElement child) {
        bool wasInPanel = child.panel != null;
        Kids.Remove(child);
        child.parent = null;
        if (wasInPanel) child.Propagate<DetachFromPanelEvent>();
    }

    public int IndexOf(VisualElement element) => contentContainer == this ? Kids.IndexOf(element) : contentContainer.IndexOf(element);
    public VisualElement ElementAt(int index) => this[index];
    public bool Contains(VisualElement child) => child != null && (child.parent == this || child.parent != null && Contains(child.parent));

    public void BringToFront() {
        if (parent == null) return;
        parent.Kids.Remove(this);
        parent.Kids.Add(this);
    }

    public void SendToBack() {
        if (parent == null) return;
        parent.Kids.Remove(this);
        parent.Kids.Insert(0, this);
    }

    /// <summary>
    /// Empty, because this stub draws nothing. Unity marks the element for repaint.
    /// </summary>
    public void MarkDirtyRepaint() { }

    /// <summary>Every element below this one, depth first (hierarchy children, including those inside content containers).</summary>
    public IEnumerable<VisualElement> Descendants() {
        foreach (var child in Kids.ToList()) {
            yield return child;
            foreach (var d in child.Descendants()) yield return d;
        }
    }

    private void Propagate<T>() where T : EventBase<T>, new() {
        foreach (var e in new[] { this }.Concat(Descendants())) {
            using var evt = EventBase<T>.GetPooled();
            e.SendEvent(evt);
            if (typeof(T) == typeof(AttachToPanelEvent)) Scheduler.GeometryChanged(e);
        }
    }

    // Queries (the element itself and its descendants, by name and class)
    public T Q<T>(string name = null, string className = null) where T : VisualElement => Query<T>(name, className).First();
    public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);
    public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement => new(this, name, className);
    public UQueryBuilder<VisualElement> Query(string name = null, string className = null) => Query<VisualElement>(name, className);

    // Focus
    public override void Focus() {
        // Checks only the panel and focusable. Unity also refuses hidden or disabled elements, and
        // sends FocusOut and FocusIn events besides Blur and Focus.
        if (panel is not Panel p || !focusable) return;
        var old = p.focusController.focusedElement as VisualElement;
        if (old == this) return;
        old?.SendEvent(BlurEvent.GetPooled());
        p.focusController.focusedElement = this;
        SendEvent(FocusEvent.GetPooled());
    }

    public override void Blur() {
        if (panel is Panel p && p.focusController.focusedElement == this) {
            p.focusController.focusedElement = null;
            SendEvent(BlurEvent.GetPooled());
        }
    }

    // Events
    public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new() {
        if (!Callbacks.Any(c => c.Type == typeof(TEventType) && Equals(c.Callback, callback) && c.Phase == useTrickleDown))
            Callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e), useTrickleDown, false));
    }

    public void RegisterCallbackOnce<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new() =>
        Callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e), useTrickleDown, true));

    public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new() =>
        Callbacks.RemoveAll(c => c.Type == typeof(TEventType) && Equals(c.Callback, callback) && c.Phase == useTrickleDown);

    /// <summary>
    /// Dispatches the event as the panel would: trickle-down callbacks from the root to the target, then the target's
    /// own, then (if it bubbles) the ancestors' bubble-up callbacks. Pointer, click and key events skip disabled elements.
    /// </summary>
    public void SendEvent(EventBase e) {
        // Dispatches at once, even when the element is in no panel. Unity drops events sent to an
        // element without a panel and can queue events sent during another dispatch.
        if (e.IsInput && !enabledInHierarchy) return;
        e.target = this;
        var path = new List<VisualElement>();
        for (var p = parent; p != null; p = p.parent) path.Add(p);
        if (e.tricklesDown)
            for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--) path[i].Invoke(e, TrickleDown.TrickleDown);
        if (!e.isPropagationStopped) Invoke(e, TrickleDown.TrickleDown);
        if (!e.isImmediatePropagationStopped) Invoke(e, TrickleDown.NoTrickleDown);
        if (e.bubbles)
            foreach (var p in path) {
                if (e.isPropagationStopped) break;
                p.Invoke(e, TrickleDown.NoTrickleDown);
            }
        e.currentTarget = null;
    }

    private void Invoke(EventBase e, TrickleDown phase) {
        var type = e.GetType();
        foreach (var c in Callbacks.Where(c => c.Type == type && c.Phase == phase).ToList()) {
            if (e.isImmediatePropagationStopped) return;
            if (c.Once) Callbacks.Remove(c);
            e.currentTarget = this;
            c.Run(e);
        }
    }

    public override string ToString() => $"{GetType().Name} {name}".TrimEnd();
}

/// <summary>A query over an element and its descendants (UQuery).</summary>
public struct UQueryBuilder<T> : IEnumerable<T> where T : VisualElement {
    private readonly VisualElement Root;
    private readonly string Name;
    private readonly List<string> ClassNames;

    public UQueryBuilder(VisualElement root, string name = null, string className = null) {
        Root = root;
        Name = name;
        ClassNames = className == null ? new List<string>() : new List<string> { className };
    }

    public UQueryBuilder<T> Class(string className) {
        ClassNames.Add(className);
        return this;
    }

    private IEnumerable<T> Matches() {
        var name = Name;
        var classes = ClassNames;
        return new[] { Root }.Concat(Root.Descendants()).OfType<T>()
            .Where(e => (name == null || e.name == name) && classes.All(e.ClassListContains));
    }

    public T First() => Matches().FirstOrDefault();
    public T Last() => Matches().LastOrDefault();
    public T AtIndex(int index) => Matches().ElementAtOrDefault(index);
    public List<T> ToList() => Matches().ToList();
    public void ForEach(Action<T> action) { foreach (var e in Matches()) action(e); }
    public UQueryBuilder<T> Build() => this;
    public IEnumerator<T> GetEnumerator() => Matches().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
