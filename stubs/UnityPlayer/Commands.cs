// Stand-in for the Unity player: its screen, mouse and keyboard, one command a line on standard input.
//   screen             prints the visible UI elements (type, #name, "text", = value) and the GameObjects with colliders
//   click NAME         clicks the visible element of that name, else the GameObject of that name, else the element with that text;
//                      a name may be a path: "hand-control/card-control[1]" is the second visible card-control inside hand-control,
//                      an unnamed element goes by its type ("context-options-control/Button[1]"),
//                      and "FullCollider[1]" is the second GameObject of that name that `screen` lists
//   hover NAME         moves the mouse over it
//   set NAME VALUE     sets a TextField, Toggle, Slider, SliderInt or DropdownField (choice or index) with its change callbacks
//   key KEYCODE        presses a key (or a chord such as LeftControl+C) for one frame and sends it to the element last set or clicked
//   wait SECONDS       runs frames for that long (60 a second), then more until as long has passed on the clock
//   focus true|false   the window gains or loses the focus
//   quit               ends
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityPlayer;

public static partial class Player {
    private static VisualElement KeyTarget;
    private static VisualElement Hovered;

    /// <summary>Runs one command line; false when it did nothing (an error was printed).</summary>
    public static bool Run(string line) {
        var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        bool done;
        switch (parts[0].ToLowerInvariant()) {
            case "screen": PrintScreen(); done = true; break;
            case "wait": done = Wait(arg); break;
            case "quit": QuitRequested = true; return true;
            case "click": done = Click(arg) && Settle(); break;
            case "hover": done = Hover(arg) && Settle(); break;
            case "set": done = Set(arg) && Settle(); break;
            case "key": done = Key(arg) && Settle(); break;
            case "focus": done = Focus(arg) && Settle(); break;
            default:
                Console.WriteLine($"error: unknown command '{parts[0]}' (screen, click NAME, hover NAME, set NAME VALUE, key KEYCODE, wait SECONDS, focus true|false, quit)");
                return false;
        }
        FlushErrors();
        return done;
    }

    private static bool Settle() {
        Frames(SettleFrames);
        return true;
    }

    // The screen

    /// <summary>The roots of the UI documents drawn on the screen (not into a texture), in the order they were made.</summary>
    private static IEnumerable<VisualElement> Roots() =>
        GameObject.All.Where(g => g != null && g.activeInHierarchy)
            .SelectMany(g => g.GetAllComponents().OfType<UIDocument>())
            .Where(d => d.enabled && (d.panelSettings == null || d.panelSettings.targetTexture == null))
            .Select(d => d.rootVisualElement);

    /// <summary>The visible elements of the screen.</summary>
    public static IEnumerable<VisualElement> Shown() => Roots().SelectMany(r => r.Descendants()).Where(e => e.IsShown);

    private static IEnumerable<GameObject> Reachable() =>
        GameObject.All.Where(g => g != null && g.activeInHierarchy && g.GetComponent<Collider>() is { enabled: true });

    private static void PrintScreen() {
        foreach (var root in Roots())
            foreach (var child in root.Children()) Print(child, 0);
        var objects = Reachable().ToList();
        if (objects.Count == 0) return;
        Console.WriteLine("GameObjects:");
        var underMouse = Physics.NextHit != null ? Physics.NextHit.gameObject : null;
        foreach (var go in objects) Console.WriteLine("  " + go.name + (go == underMouse ? " (under the mouse)" : ""));
    }

    private static void Print(VisualElement e, int depth) {
        if (!e.IsShown || e.ClassListContains("unity-base-field__label")) return;
        bool container = e.GetType() == typeof(VisualElement) || e is TemplateContainer or ScrollView or Scroller;
        bool named = e.name != "" && !e.name.StartsWith("unity-");
        bool show = named || !container && !e.name.StartsWith("unity-");
        if (show) Console.WriteLine(new string(' ', 2 * depth) + Describe(e));
        foreach (var child in e.Children()) Print(child, show ? depth + 1 : depth);
    }

    private static string Describe(VisualElement e) {
        var text = e.GetType().Name;
        if (e.name != "") text += " #" + e.name;
        var caption = e switch {
            TextElement t => t.text,
            Toggle t => t.text ?? t.label,
            Foldout f => f.text,
            GroupBox g => g.text,
            ProgressBar p => p.title,
            _ => e.GetType().GetProperty("label", BindingFlags.Public | BindingFlags.Instance)?.GetValue(e) as string,
        };
        if (!string.IsNullOrEmpty(caption)) text += " " + Quote(caption);
        var valueProperty = e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(p => p.Name == "value" && p.GetIndexParameters().Length == 0);
        if (valueProperty != null) text += " = " + Format(valueProperty.GetValue(e));
        if (e is DropdownField d && d.choices != null) text += " of [" + string.Join(", ", d.choices) + "]";
        if (e is Image { image: not null } image) text += " [" + image.image.name + "]";
        if (!e.enabledSelf) text += " (disabled)";
        return text;
    }

    private static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

    private static string Format(object value) => value switch {
        null => "null",
        string s => Quote(s),
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    // Finding what a command names: a visible element by name, else a GameObject by name, else a visible element by text.

    private static bool Find(string name, out VisualElement element, out GameObject go) {
        element = Named(name);
        go = element == null ? ReachableNamed(name) ?? GameObject.Find(name) : null;
        if (element == null && go == null) element = Shown().FirstOrDefault(e => e is TextElement t && t.text == name);
        if (element != null || go != null) return true;
        Console.WriteLine($"error: nothing visible is named '{name}'");
        return false;
    }

    /// <summary>The visible element a name or path names: "a/b[1]" is the second visible b inside the first visible a;
    /// an element without a name goes by its type, "context-options-control/Button".</summary>
    private static VisualElement Named(string path) {
        IEnumerable<VisualElement> scope = Shown();
        VisualElement found = null;
        foreach (var step in path.Split('/')) {
            var (name, index) = Indexed(step);
            found = scope.Where(e => e.name == name || e.name == "" && e.GetType().Name == name).ElementAtOrDefault(index);
            if (found == null) return null;
            scope = found.Descendants().Where(e => e.IsShown);
        }
        return found;
    }

    /// <summary>"FullCollider[1]": the second GameObject with a collider of that name, in the order `screen` lists them.</summary>
    private static GameObject ReachableNamed(string step) {
        var (name, index) = Indexed(step);
        return Reachable().Where(g => g.name == name).ElementAtOrDefault(index);
    }

    private static (string Name, int Index) Indexed(string step) {
        int open = step.IndexOf('[');
        return open > 0 && step.EndsWith(']') && int.TryParse(step[(open + 1)..^1], out var index) ? (step[..open], index) : (step, 0);
    }

    private static bool Usage(string usage) {
        Console.WriteLine("error: usage: " + usage);
        return false;
    }

    // The mouse

    private static bool Click(string name) {
        if (name == "") return Usage("click NAME");
        if (!Find(name, out var element, out var go)) return false;
        if (go != null) {
            PointAt(go);
            PressMouse();
            return true;
        }
        PointAt(element);
        if (!element.enabledInHierarchy) Console.WriteLine($"({name} is disabled)");
        element.Focus();
        SelectListItem(element);
        KeyTarget = element;
        PressMouse(element);
        return true;
    }

    private static bool Hover(string name) {
        if (name == "") return Usage("hover NAME");
        if (!Find(name, out var element, out var go)) return false;
        if (go != null) PointAt(go);
        else PointAt(element);
        return true;
    }

    /// <summary>The button goes down for a frame, then up; an element under the pointer gets MouseDown in the frame
    /// of the press and MouseUp and Click in the frame of the release, after that frame's Update; an exception from a
    /// callback is logged and the player goes on, as UI Toolkit does.</summary>
    private static void PressMouse(VisualElement element = null) {
        var position = (Vector2)Input.mousePosition;
        Input.SetMouseButton(0, true);
        Frame(() => {
            using var down = MouseDownEvent.GetPooled(position, 0, 1, Vector2.zero);
            Guard(() => element?.SendEvent(down));
        });
        Input.SetMouseButton(0, false);
        Frame(() => {
            using (var up = MouseUpEvent.GetPooled(position, 0, 1, Vector2.zero)) Guard(() => element?.SendEvent(up));
            using var click = ClickEvent.GetPooled(position, 0, 1, Vector2.zero);
            Guard(() => element?.SendEvent(click));
        });
    }

    /// <summary>The mouse over a GameObject: the raycast stand-in hits its collider, and no UI is under the pointer.</summary>
    private static void PointAt(GameObject go) {
        var camera = Camera.main;
        if (camera != null) {
            var p = camera.WorldToScreenPoint(go.transform.position);
            Input.mousePosition = new Vector3(p.x, p.y, 0);
        }
        Physics.NextHit = go.GetComponentInChildren<Collider>();
        MoveOver(null);
    }

    /// <summary>The mouse over an element: the panel picks it, and raycasts hit nothing.</summary>
    private static void PointAt(VisualElement element) {
        var center = element.worldBound.center;
        Input.mousePosition = new Vector3(center.x, Screen.height - center.y, 0);
        Physics.NextHit = null;
        MoveOver(element);
    }

    /// <summary>Sends MouseLeave to the elements the pointer leaves (innermost first), MouseEnter to those it enters
    /// (outermost first), then MouseMove to the element under it.</summary>
    private static void MoveOver(VisualElement element) {
        var position = (Vector2)Input.mousePosition;
        var before = Chain(Hovered);
        var after = Chain(element);
        foreach (var e in before.Except(after)) e.SendEvent(MouseLeaveEvent.GetPooled(position, 0, 0, Vector2.zero));
        foreach (var e in after.Except(before).Reverse()) e.SendEvent(MouseEnterEvent.GetPooled(position, 0, 0, Vector2.zero));
        Hovered = element;
        Panel.PointerOver = element;
        element?.SendEvent(MouseMoveEvent.GetPooled(position, 0, 0, Vector2.zero));
    }

    private static List<VisualElement> Chain(VisualElement e) {
        var chain = new List<VisualElement>();
        for (; e != null; e = e.parent) chain.Add(e);
        return chain;
    }

    /// <summary>A click on an item of a ListView selects that item, as the list does on pointer down.</summary>
    private static void SelectListItem(VisualElement element) {
        var list = Chain(element).OfType<ListView>().FirstOrDefault();
        if (list == null) return;
        var items = list.Items.ToList();
        int index = items.FindIndex(item => item == element || item.Contains(element));
        if (index >= 0) list.SetSelection(index);
    }

    // Fields

    private static bool Set(string arg) {
        var parts = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return Usage("set NAME VALUE");
        var name = parts[0];
        var value = parts.Length > 1 ? parts[1].Trim() : "";
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"') value = value[1..^1];
        var element = Named(name);
        if (element == null) {
            Console.WriteLine($"error: no visible element is named '{name}'");
            return false;
        }
        if (!element.enabledInHierarchy) {
            Console.WriteLine($"error: {name} is disabled");
            return false;
        }
        element.Focus();
        KeyTarget = element;
        var invariant = CultureInfo.InvariantCulture;
        switch (element) {
            case TextField t:
                t.value = value;
                return true;
            case Toggle t when bool.TryParse(value, out var b) || value is "0" or "1":
                t.value = b || value == "1";
                return true;
            case Slider s when float.TryParse(value, NumberStyles.Float, invariant, out var f):
                s.value = f;
                return true;
            case SliderInt s when int.TryParse(value, NumberStyles.Integer, invariant, out var i):
                s.value = i;
                return true;
            case DropdownField d when d.choices.Contains(value):
                d.value = value;
                return true;
            case DropdownField d when int.TryParse(value, out var i) && i >= 0 && i < d.choices.Count:
                d.index = i;
                return true;
            case TextField or Toggle or Slider or SliderInt or DropdownField:
                Console.WriteLine($"error: '{value}' is not a value for {Describe(element)}");
                return false;
            default:
                Console.WriteLine($"error: {Describe(element)} is not a field");
                return false;
        }
    }

    // The keyboard

    private static readonly Dictionary<string, KeyCode> KeyNames = new(StringComparer.OrdinalIgnoreCase) {
        ["Ctrl"] = KeyCode.LeftControl, ["Control"] = KeyCode.LeftControl, ["Shift"] = KeyCode.LeftShift,
        ["Alt"] = KeyCode.LeftAlt, ["Cmd"] = KeyCode.LeftCommand, ["Enter"] = KeyCode.Return, ["Esc"] = KeyCode.Escape,
    };

    private static bool Key(string arg) {
        var keys = new List<KeyCode>();
        foreach (var token in arg.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
            if (!ParseKey(token, out var key)) {
                Console.WriteLine($"error: unknown key '{token}'");
                return false;
            }
            keys.Add(key);
        }
        if (keys.Count == 0) return Usage("key KEYCODE (or a chord: LeftControl+C)");
        var modifiers = keys.Aggregate(EventModifiers.None, (m, k) => m | Modifier(k));
        var main = keys.LastOrDefault(k => Modifier(k) == EventModifiers.None, keys[^1]);
        char c = Character(main, (modifiers & EventModifiers.Shift) != 0);
        var target = KeyTarget != null && KeyTarget.panel != null && KeyTarget.IsShown ? KeyTarget : Roots().FirstOrDefault();

        foreach (var k in keys) Input.SetKey(k, true);
        if (c != '\0') Input.inputString = c.ToString();
        target?.SendEvent(KeyDownEvent.GetPooled(c, main, modifiers));
        Frame();
        foreach (var k in Enumerable.Reverse(keys)) Input.SetKey(k, false);
        target?.SendEvent(KeyUpEvent.GetPooled(c, main, modifiers));
        return true;
    }

    private static bool ParseKey(string token, out KeyCode key) {
        if (token.Length == 1 && char.IsDigit(token[0])) token = "Alpha" + token;
        if (KeyNames.TryGetValue(token, out key)) return true;
        return Enum.TryParse(token, true, out key) && !char.IsDigit(token[0]) && Enum.IsDefined(key);
    }

    private static EventModifiers Modifier(KeyCode key) => key switch {
        KeyCode.LeftShift or KeyCode.RightShift => EventModifiers.Shift,
        KeyCode.LeftControl or KeyCode.RightControl => EventModifiers.Control,
        KeyCode.LeftAlt or KeyCode.RightAlt => EventModifiers.Alt,
        KeyCode.LeftCommand or KeyCode.RightCommand => EventModifiers.Command,
        _ => EventModifiers.None,
    };

    /// <summary>The character a key types (KeyCodes below 127 are ASCII), or '\0'.</summary>
    private static char Character(KeyCode key, bool shift) {
        int code = (int)key;
        if (key == KeyCode.Return || key == KeyCode.KeypadEnter) return '\n';
        if (key == KeyCode.Tab) return '\t';
        if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + (key - KeyCode.Keypad0));
        if (code < 32 || code >= 127) return '\0';
        return shift && char.IsLetter((char)code) ? char.ToUpperInvariant((char)code) : (char)code;
    }

    // The window

    private static bool Focus(string arg) {
        if (!bool.TryParse(arg, out var focused)) return Usage("focus true|false");
        Application.isFocused = focused;
        Send("OnApplicationFocus", focused);
        return true;
    }

    // Time

    private static bool Wait(string arg) {
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
            return Usage("wait SECONDS");
        long end = Environment.TickCount64 + (long)(seconds * 1000);
        Frames((int)Math.Round(seconds / FrameSeconds));
        while (Environment.TickCount64 < end && !Application.IsQuitting) Frame();
        return true;
    }
}
