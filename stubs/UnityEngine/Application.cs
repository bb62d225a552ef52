// Stand-in for UnityEngine.Application: the streaming assets folder beside the program, and the quitting event raised at process exit.
namespace UnityEngine;

public static class Application {
    public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

    public static event Action quitting;

    static Application() {
        AppDomain.CurrentDomain.ProcessExit += (_, _) => quitting?.Invoke();
    }
}
