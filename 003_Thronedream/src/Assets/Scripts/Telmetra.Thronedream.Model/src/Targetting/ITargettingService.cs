/*
 * Asks the player to pick a target card from the given card IDs, with an instruction and a
 * callback object, and applies the chosen target; both calls return a GameState.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Targetting
{
    interface ITargettingService
    {
        GameState PlayerToSelectTargetCard(GameState state, Card card, ImmutableArray<int> cardIDs, IOnTargetInteracted onTargetSelected, string instruction);
        GameState OnTargetSelected(GameState state, Card sourceCard, Card targetCard);
    }
}
