/*
 * Parses the file once into a JSON tree and answers colon-separated keys by walking it: the
 * indexer gives text, GetValue converts with Json.NET, and GetValueOrDefault turns conversion
 * errors into the default.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telmetra.Thronedream.Utility;

/// <summary>Configuration read from a JSON file (appsettings.json); a relative path is looked for in the working directory, then beside the program.</summary>
public sealed class JsonFileConfiguration : IConfiguration
{
    private readonly JObject Root;

    public JsonFileConfiguration(string filePath) => Root = JObject.Parse(File.ReadAllText(Locate(filePath)));

    /// <summary>
    /// A scalar gives its value in invariant culture (1.5 gives "1.5", true gives "True"), JSON
    /// null gives an empty string, an object or array compact JSON.
    /// </summary>
    public string this[string key] => Find(key) switch
    {
        null => null,
        JValue value => Convert.ToString(value.Value, CultureInfo.InvariantCulture),
        var token => token.ToString(Formatting.None)
    };

    public T GetValue<T>(string key)
    {
        var token = Find(key);
        // A missing key or JSON null gives default(T); a value that does not convert throws.
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
    }

    /// <summary>
    /// Unlike GetValue, a value of the wrong type also gives defaultValue, e.g. "abc" read as int.
    /// </summary>
    public T GetValueOrDefault<T>(string key, T defaultValue = default)
    {
        var token = Find(key);
        if (token == null || token.Type == JTokenType.Null)
            return defaultValue;
        try
        {
            return token.ToObject<T>();
        }
        catch (Exception e) when (e is JsonException or FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// "Audio:Volume" reads Root["Audio"]["Volume"]; a missing segment or one reaching a
    /// non-object, such as an array, yields null.
    /// </summary>
    private JToken Find(string key) => key.Split(':').Aggregate<string, JToken>(Root, (token, name) => (token as JObject)?[name]);

    private static string Locate(string filePath)
    {
        // A rooted path, or one found from the working directory, is used as is; a rooted missing
        // file then fails in ReadAllText.
        if (Path.IsPathRooted(filePath) || File.Exists(filePath))
            return filePath;
        var besideProgram = Path.Combine(AppContext.BaseDirectory, filePath);
        return File.Exists(besideProgram)
            ? besideProgram
            : throw new FileNotFoundException($"Cannot find '{filePath}' in '{Directory.GetCurrentDirectory()}' or '{AppContext.BaseDirectory}'.", filePath);
    }
}
