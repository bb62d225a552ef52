/*
 * History entry holding a turn, a summary string and the count of elements it summarizes. All
 * three are readonly after construction.
 */
namespace Telmetra.Thronedream.Core.History {
    public class SummaryElement : IHistoricalElement {

        public readonly int Turn;
        public readonly string Summary;
        public readonly int NumElementsSummarized;

        public SummaryElement(int turn, string summary, int numElementsSummarized) {
            Turn = turn;
            Summary = summary;
            NumElementsSummarized = numElementsSummarized;
        }

    }
}
