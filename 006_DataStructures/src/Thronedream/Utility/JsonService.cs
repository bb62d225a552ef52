using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telmetra.Thronedream.Utility;

public class JsonService : IJsonService
{
    private static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto };

    public string Serialize<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), Settings);

    public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

    public T Deserialize<T>(string json, TypeNameHandling typeNameHandling) =>
        JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { TypeNameHandling = typeNameHandling });

    public T Deserialize<T>(string json, string key) =>
        Parse(json).TryGetValue(key, out var token) ? token.ToObject<T>(JsonSerializer.Create(Settings)) : default;

    public bool ContainsKey(string json, string key) =>
        Parse(json).TryGetValue(key, out var token) && token.Type != JTokenType.Null;

    private static JObject Parse(string json) =>
        JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
}
