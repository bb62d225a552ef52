/*
 * Immutable status text with flags for whether it is blocking and whether it is local.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Enrichment.Status
{
    public class StatusMessage
    {
        public string Text { get; }
        public bool IsBlocking { get; }
        public bool IsLocal { get; }

        public StatusMessage(string text, bool isBlocking, bool isLocal)
        {
            Text = text;
            IsBlocking = isBlocking;
            IsLocal = isLocal;
        }
    }
}
