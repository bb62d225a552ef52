using Newtonsoft.Json;

namespace Telmetra.Thronedream.Utility;

/// <summary>JSON for saves, caches and server calls: members typed as an interface or base class keep their concrete type ("$type").</summary>
public interface IJsonService
{
    string Serialize<T>(T value);

    T Deserialize<T>(string json);

    T Deserialize<T>(string json, TypeNameHandling typeNameHandling);

    /// <summary>Reads only the top-level property <paramref name="key"/> of <paramref name="json"/>.</summary>
    T Deserialize<T>(string json, string key);

    /// <summary>Whether <paramref name="json"/> has a top-level property <paramref name="key"/> that is not null.</summary>
    bool ContainsKey(string json, string key);
}
