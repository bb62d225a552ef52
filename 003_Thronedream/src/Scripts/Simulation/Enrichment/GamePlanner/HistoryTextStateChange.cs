/*
 * State change that carries a history text and a card ID, in addition to the post-change state
 * kept by the base StateChange.
 */
using Telmetra.Thronedream.Model.StateChanges;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Enrichment
{
    public class HistoryTextStateChange : StateChange
    {
        public readonly string Text;
        public readonly int CardID;

        public HistoryTextStateChange(GameState postChangeState, string text, int cardID) : base(postChangeState)
        {
            Text = text;
            CardID = cardID;
        }
    }
}
