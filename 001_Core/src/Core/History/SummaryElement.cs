namespace Telmetra.Thronedream.Core.History {
    public class SummaryElement : IHistoricalElement {

        public readonly int Turn;
        public readonly string Summary;

        public SummaryElement(int turn, string summary) {
            Turn = turn;
            Summary = summary;
        }

    }
}
