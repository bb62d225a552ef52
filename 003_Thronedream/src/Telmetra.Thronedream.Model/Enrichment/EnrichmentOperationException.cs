/*
 * Exception type for failed enrichment operations, always carrying an inner cause.
 */
using System;

namespace Telmetra.Thronedream.Model.Enrichment {
    public class EnrichmentOperationException : Exception {

        public EnrichmentOperationException(string message, Exception innerException)
            : base(message, innerException) {
        }

    }
}
