/*
 * History entry for a card play, holding the turn, the played card's ID and an array of other card
 * IDs. All three are readonly and set once by the constructor.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.History {
    public class CardPlayedHistoricalElement : IHistoricalElement {

        public readonly int Turn;
        public readonly int CardID;
        public readonly ImmutableArray<int> OtherCardIDs;

        public CardPlayedHistoricalElement(int turn, int cardID, ImmutableArray<int> otherCardIDs) {
            Turn = turn;
            CardID = cardID;
            OtherCardIDs = otherCardIDs;
        }

    }
}
