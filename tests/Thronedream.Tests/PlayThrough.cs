/*
 * Drives a game forward one action at a time. Decide maps the current step to a single action,
 * taking index 0 wherever a choice is offered, and hands it with the state to the game service,
 * which returns the next state. PlayUntil repeats Decide until a predicate holds, the game ends or
 * the action cap is reached. Each action is added to Log as it is chosen.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;

namespace Thronedream.Tests;

// Plays a game as a simple player would: first draft card, first outcome, the first playable cards, end of turn.
internal class PlayThrough(IServiceProvider provider)
{
    public readonly IGameService Game = provider.GetRequiredService<IGameService>();
    public readonly IGameQueryService Query = provider.GetRequiredService<IGameQueryService>();
    /// <summary>
    /// One entry per action, in order, giving the turn, the step it was taken from and the action's
    /// type name, which shows where a run stopped short of its target.
    /// </summary>
    public readonly List<string> Log = [];

    public async Task<GameState> Decide(GameState state)
    {
        // Any step not listed gets a plain StepAction, which advances the automatic steps. The
        // target step always picks ValidTargets[0], so an empty target list would throw here.
        IGameAction action = state.Step switch
        {
            GameStep.PlayerDraftSelection => new PickCardAction(0, null),
            GameStep.PlayerEventOutcomeSelection => new ChooseStoryContinuationAction(0),
            GameStep.PlayerTargetSelection => new SelectTargetCardAction(state.TargetData.SourceCardID, state.TargetData.ValidTargets[0]),
            GameStep.ThreatCombatDamageDistribution or GameStep.PlayerCombatDamageDistributionAndEndTurnChecks => new ConfirmDamageDistributionAction(),
            GameStep.PlayerActionPhase => PlayOrEndTurn(state),
            _ => new StepAction()
        };
        Log.Add($"turn {state.NumTurn} {state.Step}: {action.GetType().Name}");
        return await Game.ExecuteAsync(state, action);
    }

    IGameAction PlayOrEndTurn(GameState state)
    {
        // Cards are tried in hand order. The first card that passes both checks is played, and the
        // turn ends only when none does.
        foreach (var id in state.Hand)
        {
            var card = state.CardList[id];
            if (Query.CanPlayCard(state, card).Validity != Validity.Valid)
                continue;
            var positions = Query.GetPlayablePositions(state, card).Where(p => p.Item2.Validity == Validity.Valid).ToList();
            // Only these four types are placed on a cell, so only they need a valid position.
            // Every other card is played with a null position.
            var needsPosition = card.CardType is CardType.Location or CardType.Unit or CardType.Character or CardType.LocalCondition;
            if (needsPosition && positions.Count == 0)
                continue;
            return new PlayCardAction(id, needsPosition ? positions[0].Item1 : null);
        }
        return new EndTurnAction();
    }

    public async Task<GameState> PlayUntil(GameState state, Func<GameState, bool> done, int maxActions = 2000)
    {
        // done is checked before each action, so a state that already satisfies it comes back
        // unchanged. At maxActions the loop stops without throwing and leaves the caller to check
        // the result.
        for (var i = 0; i < maxActions && !done(state) && state.Step != GameStep.GameEnded; i++)
            state = await Decide(state);
        return state;
    }
}
