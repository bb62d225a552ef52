// Stand-in for UnityEngine's scene objects: Object, GameObject, Component, Transform, MonoBehaviour and the engine messages.
using System.Collections;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Imitates Unity's scene objects in plain memory. A static list holds the live GameObjects, and
/// each one keeps its Transform first and then its other components. Engine messages such as Awake,
/// OnEnable, OnDisable and OnDestroy are called by reflection through Messages as objects are
/// added, activated, cloned and destroyed. Destruction marks an object so that the equality
/// operators treat it as null. Transform keeps a parent and a child list, and world position,
/// rotation and scale are derived from them.
/// </summary>
public class Object {
    private static int NextId;
    private readonly int InstanceId = Interlocked.Increment(ref NextId);
    internal bool IsDestroyed;

    public virtual string name { get; set; } = "";
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => InstanceId;

    /// <summary>
    /// Destruction happens at once here, so the object reads as null straight after this call;
    /// Unity defers Destroy to the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj) {
        if (obj is null || obj.IsDestroyed) return;
        obj.OnDestroyed();
    }

    /// <summary>
    /// The delay t is ignored and the object is destroyed at once; in Unity it is destroyed after t
    /// seconds.
    /// </summary>
    public static void Destroy(Object obj, float t) => Destroy(obj);
    public static void DestroyImmediate(Object obj) => Destroy(obj);
    public static void DontDestroyOnLoad(Object target) { }

    internal virtual void OnDestroyed() => IsDestroyed = true;

    public static T Instantiate<T>(T original) where T : Object => (T)original.Clone(null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.Clone(parent);

    internal virtual Object Clone(Transform parent) {
        var copy = (Object)MemberwiseClone();
        copy.name = name + "(Clone)";
        return copy;
    }

    public static T FindObjectOfType<T>() where T : Object => FindAnyObjectByType<T>();
    public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>();

    public static T FindAnyObjectByType<T>() where T : Object {
        foreach (var go in GameObject.All)
        {
            if (!go.activeInHierarchy) continue;
            if (go is T g) return g;
            foreach (var c in go.Components)
                if (c is T t) return t;
        }
        return null;
    }

    public static bool operator ==(Object a, Object b) {
        bool aNull = a is null || a.IsDestroyed, bNull = b is null || b.IsDestroyed;
        if (aNull || bNull) return aNull && bNull;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object exists) => exists != null;
    public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
    public override int GetHashCode() => InstanceId;
    public override string ToString() => $"{name} ({GetType().Name})";
}

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public sealed class GameObject : Object {
    private static readonly List<GameObject> Live = new();

    /// <summary>Every GameObject not destroyed, in creation order (for the player stand-in).</summary>
    public static IReadOnlyList<GameObject> All => Live;

    internal readonly List<Component> Components = new();
    private bool ActiveSelf = true;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components) {
        this.name = name;
        Live.Add(this);
        AddComponentInternal(new Transform());
        foreach (var type in components) AddComponent(type);
    }

    public Transform transform => (Transform)Components[0];
    public GameObject gameObject => this;
    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public bool activeSelf => ActiveSelf;
    public bool activeInHierarchy => ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public bool CompareTag(string tag) => this.tag == tag;

    /// <summary>The components on this object, Transform first (for the player stand-in).</summary>
    public IReadOnlyList<Component> GetAllComponents() => Components.ToList();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType) {
        var component = (Component)Activator.CreateInstance(componentType, true);
        AddComponentInternal(component);
        if (activeInHierarchy) {
            Messages.Call(component, "Awake");
            if (component is not Behaviour { enabled: false }) Messages.Call(component, "OnEnable");
        }
        return component;
    }

    private void AddComponentInternal(Component component) {
        component.gameObject = this;
        Components.Add(component);
    }

    internal void RemoveComponent(Component component) => Components.Remove(component);

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

    public bool TryGetComponent<T>(out T component) {
        component = GetComponent<T>();
        return component != null;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) {
        if (!includeInactive && !activeInHierarchy) return default;
        var own = GetComponent<T>();
        if (own != null) return own;
        foreach (Transform child in transform) {
            var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            if (found != null) return found;
        }
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
        var result = new List<T>();
        Collect(this);
        return result.ToArray();

        void Collect(GameObject go) {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject);
        }
    }

    public void SetActive(bool value) {
        if (value == ActiveSelf) return;
        bool was = activeInHierarchy;
        ActiveSelf = value;
        if (was != activeInHierarchy) NotifyActivation(activeInHierarchy);
    }

    private void NotifyActivation(bool active) {
        foreach (var c in Components.ToList()) {
            // Disabled behaviours get no Awake here when the object is activated, unlike Unity,
            // which calls Awake on every script of a GameObject that becomes active, enabled or
            // not.
            if (c is not Behaviour b || !b.enabled) continue;
            if (active && c is MonoBehaviour mb && !mb.Awoken) Messages.Call(c, "Awake");
            Messages.Call(c, active ? "OnEnable" : "OnDisable");
        }
        foreach (Transform child in transform)
            if (child.gameObject.ActiveSelf) child.gameObject.NotifyActivation(active);
    }

    public static GameObject Find(string name) => Live.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    public static GameObject FindWithTag(string tag) => Live.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

    internal override void OnDestroyed() {
        if (IsDestroyed) return;
        foreach (Transform child in transform) child.gameObject.OnDestroyed();
        foreach (var c in Components.ToList()) {
            if (activeInHierarchy && c is Behaviour { enabled: true }) Messages.Call(c, "OnDisable");
            if (c is MonoBehaviour mb && mb.Awoken) Messages.Call(c, "OnDestroy");
            c.IsDestroyed = true;
        }
        transform.SetParent(null, false);
        Live.Remove(this);
        IsDestroyed = true;
    }

    internal override Object Clone(Transform parent) {
        var copy = new GameObject(name + "(Clone)") { tag = tag, layer = layer, ActiveSelf = ActiveSelf };
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localRotation = transform.localRotation;
        copy.transform.localScale = transform.localScale;
        foreach (var c in Components.Skip(1)) {
            var cc = c.CloneComponent();
            copy.AddComponentInternal(cc);
            // Each component gets Awake as soon as it is added, before later components and
            // children are cloned, and no OnEnable follows; Unity calls Awake and OnEnable only
            // once the whole copy exists.
            if (copy.activeInHierarchy) Messages.Call(cc, "Awake");
        }
        foreach (Transform child in transform) {
            var cc = (GameObject)child.gameObject.Clone(copy.transform);
            cc.name = child.gameObject.name;
        }
        return copy;
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject?.transform;
    public override string name { get => gameObject?.name ?? ""; set { if (gameObject != null) gameObject.name = value; } }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);

    internal Component CloneComponent() => (Component)MemberwiseClone();

    internal override void OnDestroyed() {
        // Destroying a Transform destroys its whole GameObject in this stub, whereas Unity refuses
        // to destroy a Transform and logs an error.
        if (this is Transform) {
            Destroy(gameObject);
            return;
        }
        // No OnDisable is sent before OnDestroy here, unlike Unity, which disables an enabled
        // component on an active object before destroying it.
        if (this is MonoBehaviour mb && mb.Awoken) Messages.Call(this, "OnDestroy");
        gameObject?.RemoveComponent(this);
        IsDestroyed = true;
    }

    internal override Object Clone(Transform parent) {
        var go = (GameObject)gameObject.Clone(parent);
        return go.Components[gameObject.Components.IndexOf(this)];
    }
}

public class Behaviour : Component {
    private bool Enabled = true;

    public bool enabled {
        get => Enabled;
        set {
            if (Enabled == value) return;
            Enabled = value;
            if (gameObject != null && gameObject.activeInHierarchy) Messages.Call(this, value ? "OnEnable" : "OnDisable");
        }
    }

    public bool isActiveAndEnabled => Enabled && gameObject != null && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour {
    internal bool Awoken;

    public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
    public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
    public void StopAllCoroutines() => Coroutines.StopAll(this);

    public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));

    private IEnumerator InvokeLater(string methodName, float time) {
        yield return new WaitForSeconds(time);
        Messages.Call(this, methodName);
    }

    public static void print(object message) => Debug.Log(message);
}

/// <summary>Calls the engine messages (Awake, Start, Update, OnDestroy, ...) that components declare, public or not.</summary>
public static class Messages {
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static bool Has(Component component, string message) => Find(component.GetType(), message) != null;

    public static bool Call(Component component, string message, params object[] args) {
        if (component is MonoBehaviour mb && message == "Awake") {
            if (mb.Awoken) return false;
            mb.Awoken = true;
        }
        var method = Find(component.GetType(), message);
        if (method == null || method.GetParameters().Length != args.Length) return false;
        try {
            method.Invoke(component, args);
        } catch (TargetInvocationException e) when (e.InnerException != null) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return true;
    }

    /// <summary>Calls the message on every enabled component of every active GameObject.</summary>
    public static void Broadcast(string message, params object[] args) {
        foreach (var go in GameObject.All.ToList()) {
            if (go.IsDestroyed || !go.activeInHierarchy) continue;
            foreach (var c in go.Components.ToList())
                if (c is Behaviour { enabled: true } && !c.IsDestroyed) Call(c, message, args);
        }
    }

    private static MethodInfo Find(Type type, string message) {
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
            var m = t.GetMethod(message, Flags | BindingFlags.DeclaredOnly);
            if (m != null) return m;
        }
        return null;
    }
}

public class Transform : Component, IEnumerable {
    private Transform Parent;
    private readonly List<Transform> Children = new();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => Parent; set => SetParent(value); }
    public Transform root => Parent == null ? this : Parent.root;
    public int childCount => Children.Count;
    public Transform GetChild(int index) => Children[index];
    public int GetSiblingIndex() => Parent?.Children.IndexOf(this) ?? 0;

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays) {
        if (parent == Parent) return;
        var pos = position;
        var rot = rotation;
        var scale = lossyScale;
        Parent?.Children.Remove(this);
        Parent = parent;
        Parent?.Children.Add(this);
        if (worldPositionStays) {
            position = pos;
            rotation = rot;
            var ps = Parent?.lossyScale ?? Vector3.one;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
    }

    private static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public Vector3 position {
        get => Parent == null ? localPosition : Parent.TransformPoint(localPosition);
        set => localPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
    }

    public Quaternion rotation {
        get => Parent == null ? localRotation : Parent.rotation * localRotation;
        set => localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
    }

    public Vector3 lossyScale => Parent == null ? localScale : Vector3.Scale(Parent.lossyScale, localScale);
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
        this.position = position;
        this.rotation = rotation;
    }

    /// <summary>
    /// Moves in world space; Unity's Translate with no Space argument moves along the transform's
    /// own axes.
    /// </summary>
    public void Translate(Vector3 translation) => position += translation;
    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public void LookAt(Vector3 worldPosition) {
        var dir = (worldPosition - position).normalized;
        float yaw = MathF.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        float pitch = -MathF.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
        rotation = Quaternion.Euler(pitch, yaw, 0);
    }

    public Vector3 TransformPoint(Vector3 p) {
        var local = localPosition + localRotation * Vector3.Scale(localScale, p);
        return Parent == null ? local : Parent.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 p) {
        var inParent = Parent == null ? p : Parent.InverseTransformPoint(p);
        var v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
        return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
    }

    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    public Transform Find(string n) {
        Transform current = this;
        foreach (var part in n.Split('/')) {
            current = current.Children.FirstOrDefault(c => c.name == part);
            if (current == null) return null;
        }
        return current;
    }

    public bool IsChildOf(Transform parent) => this == parent || (Parent != null && Parent.IsChildOf(parent));
    public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
}

public class RectTransform : Transform {
    public Vector2 sizeDelta { get; set; } = new(100, 100);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
}

public static class Time {
    private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
    public static float deltaTime { get; set; }
    public static float unscaledDeltaTime { get; set; }
    public static float time { get; set; }
    public static float unscaledTime { get; set; }
    public static float timeSinceLevelLoad => time;
    public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    public static int frameCount { get; set; }
    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;

    /// <summary>Starts a new frame that lasts <paramref name="unscaledDelta"/> seconds (called by the player each frame).</summary>
    public static void Advance(float unscaledDelta) {
        unscaledDeltaTime = unscaledDelta;
        deltaTime = unscaledDelta * timeScale;
        unscaledTime += unscaledDelta;
        time += deltaTime;
        frameCount++;
    }
}

public static class Screen {
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
    public static float dpi { get; set; } = 96f;
    public static bool fullScreen { get; set; }
}

public sealed class Camera : Behaviour {
    /// <summary>
    /// Falls back to an object named Main Camera when no MainCamera tag is found; Unity looks only
    /// at the tag.
    /// </summary>
    public static Camera main =>
        (GameObject.FindWithTag("MainCamera") ?? GameObject.Find("Main Camera"))?.GetComponent<Camera>();

    public float fieldOfView { get; set; } = 60f;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public float aspect => (float)Screen.width / Screen.height;
    public Color backgroundColor { get; set; }
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;

    private float FocalLength => Screen.height / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
    private float PixelsPerUnit => Screen.height / 2f / orthographicSize;

    public Vector3 WorldToScreenPoint(Vector3 position) {
        var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float k = orthographic ? PixelsPerUnit : (local.z == 0 ? 0 : FocalLength / local.z);
        return new Vector3(Screen.width / 2f + local.x * k, Screen.height / 2f + local.y * k, local.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 position) {
        float k = orthographic ? 1f / PixelsPerUnit : position.z / FocalLength;
        var local = new Vector3((position.x - Screen.width / 2f) * k, (position.y - Screen.height / 2f) * k, position.z);
        return transform.position + transform.rotation * local;
    }

    public Ray ScreenPointToRay(Vector3 position) {
        if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), transform.forward);
        var local = new Vector3((position.x - Screen.width / 2f) / FocalLength, (position.y - Screen.height / 2f) / FocalLength, 1f);
        return new Ray(transform.position, transform.rotation * local);
    }
}
