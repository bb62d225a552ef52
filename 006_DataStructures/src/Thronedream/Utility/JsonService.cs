/*
 * Serializes with Json.NET through one shared settings object: automatic type names and a resolver
 * that restores omitted defaults. The key-based reads parse the text into a JObject and convert
 * only the one property.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Telmetra.Thronedream.Utility;

public class JsonService : IJsonService
{
    private static readonly IContractResolver Resolver = new DefaultsRestoringContractResolver();

    /// <summary>
    /// Auto writes "$type" only where the runtime type differs from the declared one.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto, ContractResolver = Resolver };

    /// <summary>
    /// Passing typeof(T) makes T the declared root type, so a derived root gets "$type" too.
    /// </summary>
    public string Serialize<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), Settings);

    public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

    /// <summary>
    /// Fresh settings keep the resolver, so only the type-name handling differs.
    /// </summary>
    public T Deserialize<T>(string json, TypeNameHandling typeNameHandling) =>
        JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { TypeNameHandling = typeNameHandling, ContractResolver = Resolver });

    /// <summary>
    /// Keys match case-sensitively, and a missing key gives default(T).
    /// </summary>
    public T Deserialize<T>(string json, string key) =>
        Parse(json).TryGetValue(key, out var token) ? token.ToObject<T>(JsonSerializer.Create(Settings)) : default;

    public bool ContainsKey(string json, string key) =>
        Parse(json).TryGetValue(key, out var token) && token.Type != JTokenType.Null;

    /// <summary>
    /// Dates stay strings, so a date-looking value reaches T as its original text.
    /// </summary>
    private static JObject Parse(string json) =>
        JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

    // A member left out of the JSON for having its default value gets that default back on reading, as a constructor argument too.
    private class DefaultsRestoringContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Only members already marked Ignore change; others keep their handling.
            if (property.DefaultValueHandling == DefaultValueHandling.Ignore)
            {
                property.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
            }
            return property;
        }
    }
}
