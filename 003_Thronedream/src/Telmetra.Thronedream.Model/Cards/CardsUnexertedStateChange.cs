/*
 * Records that a batch of cards was unexerted, keeping the post-change state and the IDs of the
 * cards that changed.
 */
using Telmetra.Thronedream.Model.StateChanges;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Cards
{
    public class CardsUnexertedStateChange : StateChange
    {
        public readonly IReadOnlyList<int> CardIDs;

        public CardsUnexertedStateChange(GameState postChangeState, IReadOnlyList<int> cardIDs) : base(postChangeState)
        {
            CardIDs = cardIDs;
        }
    }
}
