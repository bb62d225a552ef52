// Stand-in for the Unity player: lays out the scene (camera, UI document, GameManager), runs the frames that call the
// engine messages, coroutines, tweens, scheduled items and `async` continuations, and takes its screen, mouse and
// keyboard as commands on standard input (see Commands.cs).
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityPlayer;

public static partial class Player {
    private const string GameManagerType = "Telmetra.Thronedream.Main.GameManager, Thronedream";
    private const float FrameSeconds = 1f / 60f;
    private const int SettleFrames = 5;

    private static MainThreadContext Context;
    private static readonly HashSet<Component> Started = new(ReferenceEqualityComparer.Instance);
    private static string LastError;
    private static int ErrorRepeats;
    private static bool QuitRequested;

    /// <summary>The exceptions reported since the start, as Unity's console would show them.</summary>
    public static int ErrorCount { get; private set; }

    public static int Main() {
        if (!Start()) return 1;
        string line;
        while (!QuitRequested && !Application.IsQuitting && (line = Console.In.ReadLine()) != null) {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            Console.WriteLine("> " + line);
            Run(line);
        }
        if (Application.IsQuitting && !QuitRequested) Console.WriteLine("(the application quit)");
        Quit();
        return 0;
    }

    /// <summary>Starts the player on the calling thread, which becomes its main thread: the folders, the scene and
    /// the first frames; false when GameManager is not in the build.</summary>
    public static bool Start() {
        ErrorCount = 0;
        SetUpFolders();
        Application.Launch();
        Context = new MainThreadContext();
        SynchronizationContext.SetSynchronizationContext(Context);
        var gameManager = Type.GetType(GameManagerType);
        if (gameManager == null) {
            Console.Error.WriteLine($"The player cannot start: the type {GameManagerType} is not in the build.");
            return false;
        }
        LayOutScene(gameManager);
        Frame();
        Send("OnApplicationFocus", true);
        Frames(SettleFrames);
        FlushErrors();
        return true;
    }

    /// <summary>Resources and StreamingAssets are the folders copied beside the player; appsettings.json is found in
    /// the working directory, else beside the player; user data goes to THRONEDREAM_USER_DATA when it is set.</summary>
    private static void SetUpFolders() {
        var here = AppContext.BaseDirectory;
        Resources.Roots.Clear();
        Resources.Roots.Add(Path.Combine(here, "Resources"));
        Application.streamingAssetsPath = Path.Combine(here, "StreamingAssets");
        var userData = Environment.GetEnvironmentVariable("THRONEDREAM_USER_DATA");
        if (!string.IsNullOrEmpty(userData)) {
            userData = Path.GetFullPath(userData);
            Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", userData);
            // As a home's .local/share, the folder exists: LocalApplicationData is "" for a missing one.
            Directory.CreateDirectory(userData);
            // UserDataParameters keeps its folder under LocalApplicationData, which is XDG_DATA_HOME on Linux.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
        } else {
            userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Thronedream");
        }
        Application.persistentDataPath = userData;
        // Unity's Windows player logs to AppData/LocalLow/<company>/<product>/Player.log, started anew each run.
        var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "LocalLow",
            Application.companyName, Application.productName);
        Directory.CreateDirectory(logFolder);
        Application.consoleLogPath = Path.Combine(logFolder, "Player.log");
        File.WriteAllText(Application.consoleLogPath, "");
        if (!File.Exists("appsettings.json")) Directory.SetCurrentDirectory(here);
        // The desktop's opener and Windows PowerShell are the stand-ins of stubs/Desktop, copied beside the player.
        var desktop = Path.Combine(here, "Desktop") + Path.PathSeparator;
        var path = Environment.GetEnvironmentVariable("PATH");
        if (!path.StartsWith(desktop)) Environment.SetEnvironmentVariable("PATH", desktop + path);
    }

    private static void LayOutScene(Type gameManager) {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var ui = new GameObject("UI");
        var document = ui.AddComponent<UIDocument>();
        document.panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
        _ = document.rootVisualElement;
        Guard(() => new GameObject("GameManager").AddComponent(gameManager));
    }

    /// <summary>One frame: async continuations, Start for new components, Update, coroutines, tweens, scheduled
    /// items, the UI's input events (after Update, as Unity's panels take them), LateUpdate, end-of-frame coroutines;
    /// then the frame's input is cleared.</summary>
    private static void Frame(Action uiEvents = null) {
        Time.Advance(FrameSeconds);
        bool idle = Context.Pump(Report) == 0;
        StartNewComponents();
        Send("Update");
        Guard(Coroutines.Tick);
        Guard(() => DOTween.Tick());
        Guard(Scheduler.Tick);
        if (uiEvents != null) Guard(uiEvents);
        Send("LateUpdate");
        Guard(Coroutines.TickEndOfFrame);
        Input.EndFrame();
        if (Time.frameCount % 600 == 0) Started.RemoveWhere(c => c == null);
        // Let real I/O (HTTP, files) make progress when there is nothing to run.
        if (idle && Context.IsEmpty) Thread.Sleep(1);
    }

    private static void Frames(int count) {
        for (int i = 0; i < count && !Application.IsQuitting; i++) Frame();
    }

    private static void StartNewComponents() {
        foreach (var go in GameObject.All.ToList()) {
            if (go == null || !go.activeInHierarchy) continue;
            foreach (var c in go.GetAllComponents())
                if (c is MonoBehaviour { enabled: true } mb && mb != null && Started.Add(mb)) Guard(() => Messages.Call(mb, "Start"));
        }
    }

    /// <summary>Calls the message on every enabled component of every active GameObject (Update only once started);
    /// an exception is reported and the others still run, as in Unity.</summary>
    private static void Send(string message, params object[] args) {
        bool needsStart = message is "Update" or "LateUpdate";
        foreach (var go in GameObject.All.ToList()) {
            foreach (var c in go.GetAllComponents()) {
                if (go == null || !go.activeInHierarchy || c == null || c is not Behaviour { enabled: true }) continue;
                if (needsStart && c is MonoBehaviour && !Started.Contains(c)) continue;
                Guard(() => Messages.Call(c, message, args));
            }
        }
    }

    /// <summary>Quitting: OnApplicationQuit, Application.quitting, then every GameObject is destroyed (OnDisable, OnDestroy).</summary>
    public static void Quit() {
        Send("OnApplicationQuit");
        Application.Quit();
        foreach (var go in GameObject.All.Where(g => g.transform.parent == null).ToList()) Guard(() => Object.Destroy(go));
        Context.Pump(Report);
        FlushErrors();
    }

    private static void Guard(Action action) {
        try {
            action();
        } catch (Exception e) {
            Report(e);
        }
    }

    /// <summary>Logs an exception as Unity's console does; the same exception thrown again is counted, not repeated.</summary>
    private static void Report(Exception e) {
        var text = e.ToString();
        if (text == LastError) {
            ErrorRepeats++;
            return;
        }
        FlushErrors();
        ErrorCount++;
        LastError = text;
        Debug.LogException(e);
    }

    private static void FlushErrors() {
        if (ErrorRepeats > 0) Debug.LogError($"(the exception above was thrown {ErrorRepeats} more times)");
        ErrorRepeats = 0;
    }
}
