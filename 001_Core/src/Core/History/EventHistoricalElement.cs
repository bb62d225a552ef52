/*
 * History entry pairing a turn number with free text, both set once.
 */
namespace Telmetra.Thronedream.Core.History {
    public class EventHistoricalElement : IHistoricalElement {

        public readonly int Turn;
        public readonly string Text;

        public EventHistoricalElement(int turn, string text) {
            Turn = turn;
            Text = text;
        }

    }
}
