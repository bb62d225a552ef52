// Stand-in for UnityEngine's Application, PlayerPrefs (kept in a JSON file), Input (fed by the player) and Resources (read from Resources folders).
using System.Globalization;
using System.Text.Json;
using UnityEngine.UIElements;

namespace UnityEngine;

public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

public enum RuntimePlatform { LinuxPlayer = 13, WindowsPlayer = 2, OSXPlayer = 1 }

public static class Application {
    public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    public static string companyName { get; set; } = "Telmetra Games";
    public static string productName { get; set; } = "Thronedream";
    public static string persistentDataPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Telmetra", "Thronedream");
    public static string version { get; set; } = "1.0.0";
    /// <summary>The player's log file (none when empty); the player sets it where Unity's Windows player writes Player.log.</summary>
    public static string consoleLogPath { get; set; } = "";
    public static int targetFrameRate { get; set; } = -1;
    public static bool runInBackground { get; set; }
    public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
    public static bool isFocused { get; set; } = true;
    public static bool isPlaying => true;
    public static bool isEditor => false;
    public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
        : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

    /// <summary>The last URL passed to OpenURL.</summary>
    public static string LastOpenedUrl { get; private set; }

    /// <summary>Set once Quit has been called; the player then ends its loop.</summary>
    public static bool IsQuitting { get; private set; }

    public static event Action quitting;

    /// <summary>
    /// Unlike Unity, which opens the URL in the browser or the app that handles it, this only
    /// records the URL in LastOpenedUrl and prints it to the console.
    /// </summary>
    public static void OpenURL(string url) {
        LastOpenedUrl = url;
        Console.WriteLine("OpenURL " + url);
    }

    /// <summary>A new start of the player in the same process: not quitting, and none of the last run's quitting handlers.</summary>
    public static void Launch() {
        IsQuitting = false;
        quitting = null;
    }

    public static void Quit() => Quit(0);

    /// <summary>
    /// The exit code is ignored and the process keeps running, unlike Unity's player, which exits;
    /// only the first call saves the prefs and raises quitting, and the player loop has to end
    /// itself by reading IsQuitting.
    /// </summary>
    public static void Quit(int exitCode) {
        if (IsQuitting) return;
        IsQuitting = true;
        PlayerPrefs.Save();
        quitting?.Invoke();
    }
}

public static class QualitySettings {
    public static int vSyncCount { get; set; } = 1;
}

public static class PlayerPrefs {
    private static Dictionary<string, object> Values;
    private static string LoadedFrom;

    private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    private static Dictionary<string, object> Prefs {
        get {
            if (Values != null && LoadedFrom == FilePath) return Values;
            LoadedFrom = FilePath;
            Values = new Dictionary<string, object>();
            if (File.Exists(LoadedFrom)) {
                using var doc = JsonDocument.Parse(File.ReadAllText(LoadedFrom));
                foreach (var p in doc.RootElement.EnumerateObject()) {
                    Values[p.Name] = p.Value.ValueKind switch {
                        JsonValueKind.String => p.Value.GetString(),
                        JsonValueKind.Number when p.Value.TryGetInt32(out var i) && !p.Value.GetRawText().Contains('.') => i,
                        JsonValueKind.Number => p.Value.GetSingle(),
                        _ => p.Value.GetRawText(),
                    };
                }
            }
            return Values;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetFloat(string key, float value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value ?? "");
    public static bool HasKey(string key) => Prefs.ContainsKey(key);

    public static void DeleteKey(string key) {
        if (Prefs.Remove(key)) Save();
    }

    public static void DeleteAll() {
        Prefs.Clear();
        Save();
    }

    /// <summary>
    /// Every set, like every delete, rewrites the whole file at once, whereas Unity keeps changes
    /// in memory until Save is called or the player quits.
    /// </summary>
    private static void Set(string key, object value) {
        Prefs[key] = value;
        Save();
    }

    public static void Save() {
        if (Values == null) return;
        Directory.CreateDirectory(Path.GetDirectoryName(LoadedFrom)!);
        using var stream = File.Create(LoadedFrom);
        using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
        w.WriteStartObject();
        foreach (var (key, value) in Values) {
            w.WritePropertyName(key);
            switch (value) {
                case int i: w.WriteNumberValue(i); break;
                case float f:
                    var text = f.ToString("R", CultureInfo.InvariantCulture);
                    w.WriteRawValue(text.Contains('.') || text.Contains('E') ? text : text + ".0");
                    break;
                default: w.WriteStringValue(value.ToString()); break;
            }
        }
        w.WriteEndObject();
    }
}

public enum KeyCode {
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
    Period = 46, Slash = 47,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Delete = 127,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    LeftCommand = 310, RightCommand = 309,
    Mouse0 = 323, Mouse1, Mouse2,
}

/// <summary>Keyboard and mouse state, fed by the player: set it before the frame's Update, then call <see cref="EndFrame"/> after it.</summary>
public static class Input {
    private static readonly HashSet<KeyCode> Held = new(), Down = new(), Up = new();
    private static readonly bool[] MouseHeld = new bool[3], MouseDown = new bool[3], MouseUp = new bool[3];
    private static Vector3 MousePosition, LastMousePosition;

    public static Vector3 mousePosition {
        get => MousePosition;
        set => MousePosition = value;
    }

    public static Vector3 mousePositionDelta => MousePosition - LastMousePosition;
    public static Vector2 mouseScrollDelta { get; set; }
    public static string inputString { get; set; } = "";
    public static bool anyKey => Held.Count > 0 || MouseHeld.Any(b => b);
    public static bool anyKeyDown => Down.Count > 0 || MouseDown.Any(b => b);

    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
    public static bool GetMouseButton(int button) => MouseHeld[button];
    public static bool GetMouseButtonDown(int button) => MouseDown[button];
    public static bool GetMouseButtonUp(int button) => MouseUp[button];

    /// <summary>Presses (true) or releases (false) a key; the change shows in GetKeyDown/GetKeyUp for this frame.</summary>
    public static void SetKey(KeyCode key, bool pressed) {
        if (pressed && Held.Add(key)) Down.Add(key);
        if (!pressed && Held.Remove(key)) Up.Add(key);
    }

    public static void SetMouseButton(int button, bool pressed) {
        if (pressed && !MouseHeld[button]) MouseDown[button] = true;
        if (!pressed && MouseHeld[button]) MouseUp[button] = true;
        MouseHeld[button] = pressed;
    }

    /// <summary>Ends the frame: clears the this-frame key/button flags, the scroll and the mouse delta.</summary>
    public static void EndFrame() {
        Down.Clear();
        Up.Clear();
        Array.Clear(MouseDown);
        Array.Clear(MouseUp);
        mouseScrollDelta = Vector2.zero;
        inputString = "";
        LastMousePosition = MousePosition;
    }
}

public class TextAsset : Object {
    public TextAsset() { }
    public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
    public string text { get; private set; } = "";
    public byte[] bytes { get; private set; } = Array.Empty<byte>();
    internal static TextAsset FromFile(string file) => new() { text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
    public override string ToString() => text;
}

public static class Resources {
    /// <summary>The Resources folders searched in order (Unity merges every Resources folder of the project).</summary>
    public static List<string> Roots { get; } = new() { Path.Combine(AppContext.BaseDirectory, "Resources") };

    public static T Load<T>(string path) where T : Object {
        foreach (var root in Roots) {
            var file = FindFile(root, path);
            if (file != null) return (T)LoadFile(file, typeof(T));
        }
        return null;
    }

    public static Object Load(string path) => Load<Object>(path);

    public static T[] LoadAll<T>(string path) where T : Object {
        var result = new List<T>();
        foreach (var root in Roots) {
            var dir = Path.Combine(root, path);
            if (!Directory.Exists(dir)) continue;
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(IsAsset).Order(StringComparer.Ordinal)) {
                if (LoadFile(file, typeof(T)) is T t) result.Add(t);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Does nothing here, unlike Unity, which frees the asset's memory.
    /// </summary>
    public static void UnloadAsset(Object assetToUnload) { }

    private static bool IsAsset(string file) => !file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase);

    private static string FindFile(string root, string path) {
        var full = Path.Combine(root, path);
        var dir = Path.GetDirectoryName(full);
        if (!Directory.Exists(dir)) return null;
        var name = Path.GetFileName(full);
        return Directory.GetFiles(dir, name + ".*").Where(IsAsset).Order(StringComparer.Ordinal)
            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
    }

    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".exr" };
    private static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".flac" };

    private static Object LoadFile(string file, Type type) {
        var name = Path.GetFileNameWithoutExtension(file);
        var ext = Path.GetExtension(file).ToLowerInvariant();
        if (type == typeof(Object)) {
            type = ext == ".uxml" ? typeof(VisualTreeAsset) : ImageExtensions.Contains(ext) ? typeof(Texture2D)
                : AudioExtensions.Contains(ext) ? typeof(AudioClip) : ext == ".mat" ? typeof(Material) : typeof(TextAsset);
        }
        Object asset;
        if (type == typeof(TextAsset)) asset = TextAsset.FromFile(file);
        else if (type == typeof(VisualTreeAsset)) asset = ext == ".uxml" ? VisualTreeAsset.FromFile(file) : null;
        else if (type == typeof(Texture2D) || type == typeof(Sprite)) {
            if (!ImageExtensions.Contains(ext)) return null;
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(file));
            texture.name = name;
            asset = type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
        } else if (type == typeof(AudioClip)) asset = AudioExtensions.Contains(ext) ? AudioClip.FromFile(file) : null;
        else if (type.IsAbstract || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes) == null) return null;
        else asset = (Object)Activator.CreateInstance(type, true);
        if (asset != null) asset.name = name;
        return asset;
    }
}
