/*
 * Records that one card was exerted, keeping the state after the change and that card's ID.
 */
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Cards
{
    public class CardExertedStateChange : StateChange
    {
        public readonly int CardID;

        public CardExertedStateChange(GameState postChangeState, int cardID) : base(postChangeState)
        {
            CardID = cardID;
        }
    }
}
