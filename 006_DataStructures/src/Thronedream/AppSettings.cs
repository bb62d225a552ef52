namespace Telmetra.Thronedream;

public static class AppSettings
{
    /// <summary>The version of this build, written into every game state.</summary>
    public static readonly Telmetra.Utility.Version Version = new(0, 34, 0);
}
