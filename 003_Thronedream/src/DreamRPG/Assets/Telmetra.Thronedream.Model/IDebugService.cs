/*
 * Debug operations: two take a state and return a changed one, and one asynchronously generates
 * planning cards for a given count.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model
{
    public interface IDebugService
    {
        GameState AddStrengthToAllFriendlyUnits(GameState state, int amount);
        GameState DiscardRandomly(GameState state);
        Task<ImmutableArray<Card>> GeneratePlanningCardsAsync(GameState state, int count);
    }
}
