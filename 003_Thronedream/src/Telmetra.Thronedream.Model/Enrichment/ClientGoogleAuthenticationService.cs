/*
 * Calls a secured web API with a bearer token. It gets the token by posting an empty JSON body to
 * the configured sign-in endpoint. The token is fetched on the first secure call and cleared when
 * the API answers 401, so the next call signs in again. Each call returns the status code along
 * with the body deserialized as T when the reply is JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Enrichment
{
    internal class ClientGoogleAuthenticationService : IClientAuthenticationService
    {
        private readonly HttpClient HttpClient = new HttpClient();
        private readonly IJsonService JsonService;
        private readonly string API_SignInURL;
        private string Token;

        public bool IsSignedIn => Token != null;

        public ClientGoogleAuthenticationService(IConfiguration configuration, IJsonService jsonService)
        {
            JsonService = jsonService;
            // The configured base URL is joined directly to sign-in, so it must end with a slash
            // for that to be its own path segment.
            API_SignInURL = $"{configuration["AppSettings:ApiBaseUrl"]}sign-in";
        }

        public async Task SignInAsync()
        {
            var response = await HttpClient.PostAsync(API_SignInURL, new StringContent("{}", Encoding.UTF8, "application/json"));
            // A failed sign-in throws here and leaves Token as it was.
            response.EnsureSuccessStatusCode();
            var signIn = JsonService.Deserialize<SignInResponse>(await response.Content.ReadAsStringAsync());
            Token = signIn.Token;
        }

        public async Task<APICallResult<T>> CallSecureAPIFunction<T>(string url, HttpMethod method, object? payload = null)
        {
            if (!IsSignedIn)
            {
                await SignInAsync();
            }

            using var request = new HttpRequestMessage(method, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            // A null payload is sent as an empty JSON object.
            request.Content = new StringContent(payload == null ? "{}" : JsonService.Serialize(payload), Encoding.UTF8, "application/json");

            using var response = await HttpClient.SendAsync(request);
            // The current call is not retried; its 401 result still goes back to the caller.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                Token = null;
            }

            T value = default;
            // MediaType excludes parameters, so application/json; charset=utf-8 still matches. Any
            // other content leaves value at its default.
            if (response.Content.Headers.ContentType?.MediaType == "application/json")
            {
                value = JsonService.Deserialize<T>(await response.Content.ReadAsStringAsync());
            }
            return new APICallResult<T>(value, response.StatusCode);
        }

        private class SignInResponse
        {
            public readonly string Token;

            public SignInResponse(string token)
            {
                Token = token;
            }
        }
    }
}
