namespace Telmetra.Thronedream.Utility;

/// <summary>Settings read by key; a key names nested sections joined by ':' (e.g. "AppSettings:ApiBaseUrl").</summary>
public interface IConfiguration
{
    /// <summary>The value as text, or null if the key is absent.</summary>
    string this[string key] { get; }

    /// <summary>The value converted to <typeparamref name="T"/>, or default if the key is absent.</summary>
    T GetValue<T>(string key);

    /// <summary>The value converted to <typeparamref name="T"/>, or <paramref name="defaultValue"/> if the key is absent or does not convert.</summary>
    T GetValueOrDefault<T>(string key, T defaultValue = default);
}
