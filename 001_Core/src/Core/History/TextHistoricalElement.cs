/*
 * History entry pairing a turn number with a text string, both readonly.
 */
namespace Telmetra.Thronedream.Core.History {
    public class TextHistoricalElement : IHistoricalElement {

        public readonly int Turn;
        public readonly string Text;

        public TextHistoricalElement(int turn, string text) {
            Turn = turn;
            Text = text;
        }

    }
}
