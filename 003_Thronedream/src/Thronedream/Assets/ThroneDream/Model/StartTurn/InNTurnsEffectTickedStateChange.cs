/*
 * Records that a card's turn countdown ticked down, with the turns still left and the game state
 * after the tick. StartTurnService emits it when a unit's initial immobility loses a turn.
 */
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.StartTurn
{
    public class InNTurnsEffectTickedStateChange : StateChange
    {
        public readonly int CardID;
        public readonly int NumTurnsLeft;

        public InNTurnsEffectTickedStateChange(GameState postChangeState, int cardID, int numTurnsLeft) : base(postChangeState)
        {
            this.CardID = cardID;
            this.NumTurnsLeft = numTurnsLeft;
        }
    }
}
