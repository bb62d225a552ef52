
namespace Telmetra.Thronedream.Model.Persistence {
    /// <summary>Brings a saved game's JSON from <see cref="SourceVersion"/> up to <see cref="TargetVersion"/>.</summary>
    internal interface IVersionHandler {
        Version SourceVersion { get; }
        Version TargetVersion { get; }
        string Process(string json);
    }
}
