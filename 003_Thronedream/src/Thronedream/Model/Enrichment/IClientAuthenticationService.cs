using System.Net.Http;

namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>Provides support for authentication of the player.</summary>
/// <remarks>
/// Useful to authenticate network calls to protected API functions.
/// </remarks>
public interface IClientAuthenticationService
{
    bool IsSignedIn { get; }
    
    Task SignInAsync();
    /// <summary>
    /// The payload is optional and defaults to null, e.g. for requests without a body.
    /// </summary>
    Task<APICallResult<T>> CallSecureAPIFunction<T>(string url, HttpMethod method, object? payload = null);
}
