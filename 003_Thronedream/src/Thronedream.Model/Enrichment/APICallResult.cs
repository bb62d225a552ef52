/*
 * Immutable pair of an optional value of type T and the HTTP status code returned with it.
 */
using System.Net;

namespace Telmetra.Thronedream.Model.Enrichment
{
    public class APICallResult<T>
    {
        public T? Value { get; }
        public HttpStatusCode StatusCode { get; }

        public APICallResult(T? value, HttpStatusCode statusCode)
        {
            this.Value = value;
            this.StatusCode = statusCode;
        }
    }
}
