/*
 * Exercises the game rules through the assembled services: each test starts a seeded game, plays
 * it forward until a chosen situation arises, and then executes one action or calls a service
 * directly and checks the resulting state. xUnit builds a new class instance for each test, so
 * each one gets its own provider and PlayThrough. Many tests depend on a given seed reaching the
 * situation described in their comment, and Reach fails with the seed and turn when it does not.
 * Some tests reshape the state directly, with ICardService.Update or the zone-changing service, to
 * set up a case before the rule runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Acts.Goals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Xunit;

namespace Thronedream.Tests;

// The rules the game's turn rests on, reached through the services as the program joins them.
public class RulesTests
{
    readonly IServiceProvider Provider = ModelProvider.Build();
    readonly PlayThrough Play;

    public RulesTests() => Play = new PlayThrough(Provider);

    T Get<T>() => Provider.GetRequiredService<T>();

    /// <summary>
    /// A new game starts with the given seed, difficulty (default 2) and NarrativeLevel.Full, and
    /// is played until done holds. The closing assertion means a seed that stops short fails here
    /// instead of in the test body.
    /// </summary>
    async Task<GameState> Reach(int seed, Func<GameState, bool> done, int difficulty = 2)
    {
        var state = await Play.Game.StartNewGameAsync(seed, difficulty, false, null, NarrativeLevel.Full);
        state = await Play.PlayUntil(state, done);
        Assert.True(done(state), $"seed {seed} did not reach the situation by turn {state.NumTurn}");
        return state;
    }

    /// <summary>
    /// A cell with a negative LocationCardID holds no location, so these are enemy units standing
    /// outside any location.
    /// </summary>
    static IEnumerable<Card> EnemyUnitsOnEmptyCells(GameState state) =>
        state.CardList.Where(c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && !c.IsOwnedByPlayer
            && state.Board[c.BoardPosition.Row, c.BoardPosition.Column].LocationCardID < 0);

    /// <summary>
    /// Card IDs double as indices into CardList. A negative ID means there is no location at that
    /// cell, and null is returned.
    /// </summary>
    static Card LocationAt(GameState state, BoardPos pos)
    {
        var id = state.Board[pos.Row, pos.Column].LocationCardID;
        return id < 0 ? null : state.CardList[id];
    }

    // Playing cards

    [Fact]
    public async Task PlayingACardPaysItsCostAndPlacesItOnTheBoard()
    {
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase);
        // Only a unit with no on-play effect is picked, so the cost and the placement are the only
        // changes that playing it makes.
        var card = state.Hand.Select(id => state.CardList[id]).First(c => c.CardType == CardType.Unit && !c.Effects.Any(e => e is IOnPlayEffect)
            && Play.Query.CanPlayCard(state, c).Validity == Validity.Valid);
        var position = Play.Query.GetPlayablePositions(state, card).First(p => p.Item2.Validity == Validity.Valid).Item1;

        var played = await Play.Game.ExecuteAsync(state, new PlayCardAction(card.ID, position));

        var placed = played.CardList[card.ID];
        Assert.Equal(CardZone.Board, placed.Zone);
        Assert.Equal(position, placed.BoardPosition);
        Assert.Contains(card.ID, played.Board[position.Row, position.Column].ResidentCardIDs);
        Assert.DoesNotContain(card.ID, played.Hand);
        // Resources drop by exactly the card's cost.
        Assert.Equal(state.Resources - card.Cost, played.Resources);
    }

    [Fact]
    public async Task ACardThatCannotBePaidForIsRefused()
    {
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase);
        // The cast assumes this seed's act goal is a TakeActionActGoal; any other goal type throws
        // InvalidCastException here.
        var goalCard = state.CardList[((TakeActionActGoal)state.Act.GoalCondition).CardID];
        Assert.False(Get<IResourceService>().CanPayCost(state, goalCard.Cost));

        // The query reports the card as obviously invalid, and executing the play anyway throws
        // instead of returning a state.
        Assert.Equal(Validity.InvalidObvious, Play.Query.CanPlayCard(state, goalCard).Validity);
        await Assert.ThrowsAsync<InvalidOperationException>(() => Play.Game.ExecuteAsync(state, new PlayCardAction(goalCard.ID, null)));
    }

    // Movement on the board

    [Fact]
    public async Task AUnitMovesBetweenLocationsOnlyAlongLinksOpenOnBothSides()
    {
        // Seed 1, turn 3: a unit at the home location (open east, south, west) and a location to its west open to the east.
        var state = await Reach(1, s => s.NumTurn == 3 && s.Step == GameStep.PlayerActionPhase);
        var movement = Get<IMovementService>();
        var unit = state.CardList.First(c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && c.IsOwnedByPlayer);
        var west = new BoardPos(unit.BoardPosition.Row, unit.BoardPosition.Column - 1);
        var westLocation = LocationAt(state, west);

        // The western cell is the only reachable target while both sides of the link are open.
        Assert.Equal(west, Assert.Single(movement.GetPositionsMovableTo(state, unit)));

        // Clearing only the East flag of the western location closes the link from that side, and
        // the unit then has nowhere to move.
        var closed = Get<ICardService>().Update(state, westLocation.WithAccessDirection(westLocation.AccessDirection & ~AccessDirectionFlags.East));
        Assert.Empty(movement.GetPositionsMovableTo(closed, unit));
    }

    [Fact]
    public async Task AThreatUnitOnAnEmptyCellEntersALocationOnlyThroughItsAccessLink()
    {
        // Seed 1: the first threat unit stands north of the home location, which has no northern link; it is freed of its initial immobility.
        var state = await Reach(1, s => s.Step == GameStep.PlayerActionPhase && EnemyUnitsOnEmptyCells(s).Any());
        var movement = Get<IMovementService>();
        // Stripping all effects frees the unit of its initial immobility, so only access links
        // decide its movement.
        var unit = EnemyUnitsOnEmptyCells(state).First().WithEffects([]);
        state = Get<ICardService>().Update(state, unit);
        // One row down is south, where the home location lies.
        var south = new BoardPos(unit.BoardPosition.Row + 1, unit.BoardPosition.Column);
        var location = LocationAt(state, south);
        Assert.Equal(AccessDirectionFlags.None, location.AccessDirection & AccessDirectionFlags.North);

        Assert.Empty(movement.GetPositionsMovableTo(state, unit));

        // Opening the location's northern side is enough to make that cell the unit's single move.
        var opened = Get<ICardService>().Update(state, location.WithAccessDirection(location.AccessDirection | AccessDirectionFlags.North));
        Assert.Equal(south, Assert.Single(movement.GetPositionsMovableTo(opened, unit)));
    }

    // Combat

    [Fact]
    public async Task TheDamageDistributionMovesWithinItsLimitsAndConfirmingItDamagesTheUnits()
    {
        // Seed 37, turn 5: a threat unit attacks two player units at the home location; its damage can be spread.
        var state = await Reach(37, s => s.Step == GameStep.ThreatCombatDamageDistribution && s.Combat != null);
        Assert.True(Play.Query.CanModifyDamageDistribution(state, true));
        // Both entries are player units: one already takes damage and one takes none, so damage
        // can be moved from the first to the second.
        var damaged = state.Combat.DamageDistribution.First(d => d.Damage > 0 && state.CardList[d.CardID].IsOwnedByPlayer);
        var spared = state.Combat.DamageDistribution.First(d => d.Damage == 0 && state.CardList[d.CardID].IsOwnedByPlayer);

        // All the enemy's damage is already assigned: none more can be added.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Play.Game.ExecuteAsync(state, new ModifyDamageDistributionAction(spared.CardID, 1)));

        state = await Play.Game.ExecuteAsync(state, new ModifyDamageDistributionAction(damaged.CardID, -damaged.Damage));
        // Removing all of the damaged unit's share leaves damage unassigned, so the combat cannot
        // conclude until the same amount is placed elsewhere.
        Assert.False(state.Combat.CanConclude);
        state = await Play.Game.ExecuteAsync(state, new ModifyDamageDistributionAction(spared.CardID, damaged.Damage));
        Assert.True(state.Combat.CanConclude);
        Assert.Equal(damaged.Damage, state.Combat.DamageDistribution.Single(d => d.CardID == spared.CardID).Damage);

        // The distribution is copied before confirming so that afterwards it can still name the
        // enemies whose assigned damage reaches their strength.
        var combatCards = state.Combat.DamageDistribution.ToList();
        state = await Play.Game.ExecuteAsync(state, new ConfirmDamageDistributionAction());

        Assert.Equal(damaged.Damage, state.CardList[spared.CardID].Damage);
        Assert.Equal(0, state.CardList[damaged.CardID].Damage);
        // An enemy whose assigned damage is at least its strength must have left the board.
        foreach (var enemy in combatCards.Where(d => !state.CardList[d.CardID].IsOwnedByPlayer && d.Damage >= state.CardList[d.CardID].Strength))
            Assert.NotEqual(CardZone.Board, state.CardList[enemy.CardID].Zone);
    }

    [Fact]
    public async Task AUnitOfEachSideInTheBoardsLastCellFight()
    {
        // Seed 37, turn 5: the two sides of a combat are moved alone to the last cell before the combat checks.
        var state = await Reach(37, s => s.Step == GameStep.ThreatCombatDamageDistribution && s.Combat != null);
        var zones = Get<IZoneChangingService>();
        // The first player unit and the first enemy unit in the distribution become the two
        // fighters.
        int[] fighters = [state.Combat.DamageDistribution.First(d => state.CardList[d.CardID].IsOwnedByPlayer).CardID,
            state.Combat.DamageDistribution.First(d => !state.CardList[d.CardID].IsOwnedByPlayer).CardID];
        // The running combat is cleared and the step iteration set back to 0, so the next step
        // starts its checks afresh on the rebuilt board.
        state = state.WithCombat(null).WithStepIteration(0);
        // ToList fixes the set of units to remove before the loop starts replacing state.
        foreach (var unit in state.CardList.Where(c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && !fighters.Contains(c.ID)).ToList())
            state = zones.MoveCardToOutOfPlay(state, unit).State;
        // The last cell is the bottom-right corner of the board.
        var last = new BoardPos(state.Board.Rows - 1, state.Board.Columns - 1);
        foreach (var id in fighters)
            state = zones.MoveCardToBoardAtPosition(state, state.CardList[id], last).State;

        var next = await Play.Game.ExecuteAsync(state, new StepAction());

        Assert.Equal(GameStep.ThreatCombatDamageDistribution, next.Step);
        // The combat that follows involves exactly the two fighters; sorting both ID lists makes
        // the comparison ignore order.
        Assert.Equal(fighters.Order(), next.Combat.DamageDistribution.Select(d => d.CardID).Order());
    }

    // End of turn

    [Fact]
    public async Task AfterTheTurnEndsTheResourceGenerationAddsWhatTheCardsInPlayGenerate()
    {
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase);
        state = await Play.Game.ExecuteAsync(state, new EndTurnAction());
        state = await Play.PlayUntil(state, s => s.Step == GameStep.ResourceGeneration);
        var generated = ResourceAmount.Free;
        // The expected gain is summed over every player card in play that has a
        // resource-generating effect. It is asserted non-zero so that the check below means
        // something.
        foreach (var (card, effect) in Get<IEffectService>().GetCardEffectsInPlay<IResourceGeneratingEffect>(state, false, CardOwnershipQuery.Player))
            generated += effect.CalculateResourceGeneration(state, card, Provider).Amount;
        Assert.NotEqual(ResourceAmount.Free, generated);

        var next = await Play.Game.ExecuteAsync(state, new StepAction());

        // One step of resource generation adds exactly that sum.
        Assert.Equal(state.Resources + generated, next.Resources);
    }

    [Fact]
    public async Task AtTheEndOfTheTurnABleedingThreatDamagesThePlayerUnitsAtItsLocation()
    {
        // Seed 7, turn 2: a threat condition that bleeds units stands at the home location with a player unit.
        static Card Bleeder(GameState s) => s.CardList.FirstOrDefault(c => c.Zone == CardZone.Board && c.Effects.Any(e => e is AtEOTColocatedUnitsTakeDamageEffect));
        // The game is played until a bleeding card is on the board and a player unit shares its
        // position.
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase && Bleeder(s) is { } b
            && s.CardList.Any(c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && c.IsOwnedByPlayer && c.BoardPosition == b.BoardPosition));
        var bleeder = Bleeder(state);
        // Every bleeding effect on the card counts, so two effects of 1 each are expected to add 2
        // damage.
        var amount = bleeder.Effects.OfType<AtEOTColocatedUnitsTakeDamageEffect>().Sum(e => e.Amount);
        Assert.NotEqual(0, amount);
        var unit = state.CardList.First(c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && c.IsOwnedByPlayer && c.BoardPosition == bleeder.BoardPosition);

        state = await Play.Game.ExecuteAsync(state, new EndTurnAction());
        // Play stops at the Autosave step, past the end-of-turn effects.
        state = await Play.PlayUntil(state, s => s.Step == GameStep.Autosave);

        Assert.Equal(unit.Damage + amount, state.CardList[unit.ID].Damage);
    }

    [Fact]
    public async Task AtTheEndOfTheTurnAHealingLocationHealsOnlyTheFriendlyUnitsThere()
    {
        // Seed 37, turn 5: a threat unit and two player units stand at the home location; each is given a point of damage.
        var state = await Reach(37, s => s.Step == GameStep.ThreatCombatDamageDistribution && s.Combat != null);
        var cards = Get<ICardService>();
        var units = state.Combat.DamageDistribution.Select(d => state.CardList[d.CardID]).ToList();
        // Each combat unit, player or enemy, is set to exactly 1 damage so that healing shows as a
        // drop to 0.
        foreach (var unit in units)
            state = cards.Update(state, unit.WithDamage(1));
        var location = LocationAt(state, units[0].BoardPosition);
        var heal = new AtEndOfTurnColocatedUnitsHealEffect(0, 1, false);
        state = cards.Update(state, location.WithEffects(location.Effects.Add(heal)));

        // The heal is run directly on the location as it stands in the updated state, without
        // playing out a turn.
        state = heal.OnEndOfTurn(state, state.CardList[location.ID], Provider).State;

        // Requiring an enemy among the units keeps the "only friendly" half of the check from
        // passing with nothing to test.
        Assert.Contains(units, u => !u.IsOwnedByPlayer);
        Assert.All(units, u => Assert.Equal(u.IsOwnedByPlayer ? 0 : 1, state.CardList[u.ID].Damage));
    }

    // Threat

    [Fact]
    public async Task AThreatUnitArrivesOnTheBoardAtItsInitialPosition()
    {
        // Seed 7, turn 5: the threat casts an enemy unit.
        var state = await Reach(7, s => s.Step == GameStep.ThreatCasting && s.CardList[s.CastingCardID].CardType == CardType.Unit);
        var threat = state.CardList[state.CastingCardID];
        // The cast card waits in the CurrNews zone before it resolves.
        Assert.Equal(CardZone.CurrNews, threat.Zone);

        var next = await Play.Game.ExecuteAsync(state, new StepAction());

        var arrived = next.CardList[threat.ID];
        Assert.Equal(CardZone.Board, arrived.Zone);
        Assert.False(arrived.IsOwnedByPlayer);
        // The unit lands on the first of its initial threat positions and is listed among that
        // cell's residents.
        Assert.Equal(threat.InitialThreatPositions[0], arrived.BoardPosition);
        Assert.Contains(threat.ID, next.Board[arrived.BoardPosition.Row, arrived.BoardPosition.Column].ResidentCardIDs);
    }

    [Fact]
    public async Task AGlobalThreatConditionArrivesAmongTheActiveConditions()
    {
        // Seed 3, turn 4: the threat casts a global condition.
        var state = await Reach(3, s => s.Step == GameStep.ThreatCasting && s.CardList[s.CastingCardID].CardType == CardType.GlobalCondition);
        var threat = state.CardList[state.CastingCardID];

        var next = await Play.Game.ExecuteAsync(state, new StepAction());

        // A global condition lands in the ActiveConditions zone and also in the state's list of
        // active conditions.
        Assert.Equal(CardZone.ActiveConditions, next.CardList[threat.ID].Zone);
        Assert.Contains(threat.ID, next.ActiveConditions);
    }

    [Fact]
    public async Task AThreatActionDamagingAUnitItHasAlreadyDestroyedLeavesItOutOfPlay()
    {
        // Seed 29, Apprentice, turn 16: the threat's action deals 1 damage to all friendly units, destroying one, then damages that unit.
        var state = await Reach(29, s => s.NumTurn == 16 && s.Step == GameStep.PostThreatCombatChecks, difficulty: 1);
        state = await Play.Game.ExecuteAsync(state, new StepAction());
        Assert.Equal(GameStep.ThreatCasting, state.Step);
        var threat = state.CardList[state.CastingCardID];
        Assert.IsType<DealDamageToAllFriendlyUnitsEffect>(threat.Effects[0]);
        var unit = state.CardList[Assert.IsType<DamageSpecificUnitEffect>(threat.Effects[1]).SpecificCardID];
        // The unit is one point from destruction, so the first effect's 1 damage to all friendly
        // units destroys it before the second effect targets it.
        Assert.Equal(unit.Strength - 1, unit.Damage);

        var next = await Play.Game.ExecuteAsync(state, new StepAction());

        // The cast resolves without error and the game moves on to resource generation, leaving
        // both the unit and the threat card out of play.
        Assert.Equal(GameStep.ResourceGeneration, next.Step);
        Assert.Equal(CardZone.OutOfPlay, next.CardList[unit.ID].Zone);
        Assert.Equal(CardZone.OutOfPlay, next.CardList[threat.ID].Zone);
    }

    [Fact]
    public async Task ShorteningTheTimerOfACardAlreadyOutOfPlayLeavesTheOutOfPlayCardsAsTheyAre()
    {
        // Seed 18, Master, turn 19: an action shortens the timer of a threat condition that is already out of play.
        static Card Shortener(GameState s) => s.Hand.Select(id => s.CardList[id]).FirstOrDefault(c => c.Effects.OfType<ReduceInNTurnsEffect>().Any(e => s.CardList[e.SpecificCardID].Zone == CardZone.OutOfPlay));
        var state = await Reach(18, s => s.NumTurn == 19 && s.Step == GameStep.PlayerActionPhase && Shortener(s) is { } c && Play.Query.CanPlayCard(s, c).Validity == Validity.Valid, difficulty: 4);
        // These out-of-play cards and their turn counters are captured before the play, so the
        // check can show that none of them comes back or changes.
        var outOfPlay = state.CardList.Where(c => c.Zone == CardZone.OutOfPlay && c.Effects.Any(e => e is InNTurnsEffect)).ToList();
        Assert.NotEmpty(outOfPlay);

        var next = await Play.Game.ExecuteAsync(state, new PlayCardAction(Shortener(state).ID, null));

        Assert.All(outOfPlay, c => Assert.Equal(CardZone.OutOfPlay, next.CardList[c.ID].Zone));
        // Counters are compared as sequences, so each InNTurnsEffect must keep its NumTurns in the
        // same order.
        Assert.All(outOfPlay, c => Assert.Equal(c.Effects.OfType<InNTurnsEffect>().Select(e => e.NumTurns), next.CardList[c.ID].Effects.OfType<InNTurnsEffect>().Select(e => e.NumTurns)));
    }

    [Fact]
    public async Task EndingAThreatConditionForItsPriceShowsItsHistoryTextAtTheCardAndKeepsTheOutcomeInTheHistory()
    {
        // Seed 7, turn 2: a threat condition on the board can be ended for a price; its texts are as an enriched game gives them.
        static Card Bribable(GameState s) => s.CardList.FirstOrDefault(c => c.Zone == CardZone.Board && c.Effects.Any(e => e is PayToRemoveFromPlayEffect));
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase && Bribable(s) != null);
        var card = Bribable(state);
        var bribe = card.Effects.OfType<PayToRemoveFromPlayEffect>().First();
        // The card is renamed and its bribe effect given enrichment text, so the expected history
        // strings are fixed.
        state = Get<ICardService>().Update(state, card.WithName("Raiders' Camp").WithEffects(card.Effects.Replace(bribe, (IEffect)bribe.WithAdditionalEnrichment("The raiders take the gold and leave."))));
        // Adding the bribe's cost makes the payment possible, and clearing state changes leaves
        // only the ones produced by the ability below.
        state = Get<IResourceService>().AddResource(state, bribe.Cost).WithStateChanges([]);

        // Ability index 0 is the card's first ability, taken here to be the bribe.
        var next = await Play.Game.ExecuteAsync(state, new UseAbilityAction(card.ID, 0, null));

        Assert.Equal(CardZone.OutOfPlay, next.CardList[card.ID].Zone);
        // Exactly one history text is shown, carrying the enrichment text alone and tied to the
        // ended card.
        var shown = Assert.Single(next.StateChanges.OfType<HistoryTextStateChange>());
        Assert.Equal(("The raiders take the gold and leave.", card.ID), (shown.Text, shown.CardID));
        // The stored history entry holds the same text plus the bracketed ending note.
        Assert.Equal("The raiders take the gold and leave. ['Raiders' Camp' ended]", Assert.IsType<TextHistoricalElement>(next.History[^1]).Text);
    }

    // Events

    [Fact]
    public async Task TheChosenEventOutcomeAppliesItsEffects()
    {
        // Seed 7, turn 1: the second outcome gives supplies.
        var state = await Reach(7, s => s.Step == GameStep.PlayerEventOutcomeSelection && s.Event != null);
        var outcome = state.Event.Outcomes[1];
        // Cast requires every effect of this outcome to be a ResourceEffect. Their amounts are
        // added into one ResourceAmount, starting from Free.
        var gain = outcome.Effects.Cast<ResourceEffect>().Aggregate(ResourceAmount.Free, (sum, e) => sum + new ResourceAmount(e.Resource, e.Amount));
        Assert.NotEqual(ResourceAmount.Free, gain);

        var next = await Play.Game.ExecuteAsync(state, new ChooseStoryContinuationAction(1));

        // Choosing outcome 1 adds exactly that gain and clears the pending event.
        Assert.Equal(state.Resources + gain, next.Resources);
        Assert.Null(next.Event);
    }

    // Acts

    [Fact]
    public async Task TheActGoalIsAchievedOnceItsCardIsPlayed()
    {
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase);
        var actService = Get<IActService>();
        var goalCard = state.CardList[((TakeActionActGoal)state.Act.GoalCondition).CardID];
        // Adding the goal card's cost makes it playable, so the only thing that can flip the goal
        // is the play itself.
        state = Get<IResourceService>().AddResource(state, goalCard.Cost);
        Assert.False(actService.ActGoalAchievedCheck(state).actGoalAchieved);

        state = await Play.Game.ExecuteAsync(state, new PlayCardAction(goalCard.ID, null));

        Assert.True(actService.ActGoalAchievedCheck(state).actGoalAchieved);
    }

    [Fact]
    public async Task WithNoThreatUnitTheDefeatArmyGoalPlacesOneAndIsMetOnceItIsDefeated()
    {
        // The console variable is set before the game starts, so the first act is built with the
        // army goal.
        Get<IConsoleVariables>().Set("Act_NonAI_Goal1", "DEFEAT_ARMY");
        var state = await Reach(7, s => s.Step == GameStep.PlayerActionPhase);
        var actService = Get<IActService>();
        var goal = Assert.IsType<DefeatArmyActGoal>(state.Act.GoalCondition);
        // Exactly one enemy unit is on the board, and it is the unit the goal tracks.
        var unit = Assert.Single(state.CardList, c => c.Zone == CardZone.Board && c.CardType == CardType.Unit && !c.IsOwnedByPlayer);
        Assert.Equal(unit.ID, goal.UnitCardID);
        Assert.Contains(unit.Effects, e => e is UnitImmobileUntilAttackedEffect);
        Assert.True(unit.Strength > 0);
        Assert.Equal("Defeat <b>Army</b>", goal.GetText(Provider, state));

        state = await Play.Game.ExecuteAsync(state, new EndTurnAction());
        // A full turn passes while still in act 1, and the goal stays unmet while the unit remains
        // in play.
        state = await Play.PlayUntil(state, s => s.Step == GameStep.PlayerActionPhase);
        Assert.Equal(1, state.Act.NumAct);
        Assert.False(actService.ActGoalAchievedCheck(state).actGoalAchieved);

        // Moving the unit out of play directly stands in for its defeat and is enough to meet the
        // goal.
        state = Get<IZoneChangingService>().MoveCardToOutOfPlay(state, state.CardList[unit.ID]).State;
        Assert.True(actService.ActGoalAchievedCheck(state).actGoalAchieved);
    }
}
