/*
 * Answers questions about a game state without changing it, handing each query to one of five
 * injected services once the current step allows it. Card-play queries need the player action
 * phase, and damage-distribution queries need one of the two combat damage distribution steps.
 * Outside those steps CanPlayCard and CanPlayCardAt give a negative answer, while position,
 * ability and distribution queries throw InvalidOperationException. Dependency queries and
 * IsCardPositionedOnPlay run in any step.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Units;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model;

internal class GameQueryService : IGameQueryService
{
    private readonly ICardService CardService;
    private readonly IPlayService PlayService;
    private readonly IAbilityService AbilityService;
    private readonly ICombatService CombatService;
    private readonly CardDependencyService CardDependencyService;

    public GameQueryService(
        ICardService cardService,
        IPlayService playService,
        IAbilityService abilityService,
        ICombatService combatService,
        CardDependencyService cardDependencyService)
    {
        // Every dependency is required, so a missing service fails here at construction rather
        // than on a later query.
        CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
        PlayService = playService ?? throw new ArgumentNullException(nameof(playService));
        AbilityService = abilityService ?? throw new ArgumentNullException(nameof(abilityService));
        CombatService = combatService ?? throw new ArgumentNullException(nameof(combatService));
        CardDependencyService = cardDependencyService ?? throw new ArgumentNullException(nameof(cardDependencyService));
    }

    /// <summary>
    /// The name is trimmed, then must be 2 to 32 characters and must not match, ignoring case, any
    /// card outside the NonExistent zone or any story character.
    /// </summary>
    public bool IsValidCharacterName(GameState state, string name)
    {
        if (name == null)
        {
            return false;
        }

        // Length is counted after trimming, so " x " becomes "x" with length 1 and is rejected.
        name = name.Trim();

        return !string.IsNullOrWhiteSpace(name)
            && name.Length is >= 2 and <= 32
            && !state.CardList.Any(c => c.Zone != CardZone.NonExistent && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            && !state.StoryCharacters.Any(sc => sc.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Outside the action phase this returns InvalidObvious without asking PlayService.
    /// </summary>
    public ValidityExplanation CanPlayCard(GameState state, Card card) =>
        state.Step == GameStep.PlayerActionPhase
            ? PlayService.CanPlayCard(state, card)
            : ValidityExplanation.InvalidObvious;

    public bool IsCardPositionedOnPlay(Card card) => PlayService.IsCardPositionedOnPlay(card);

    public ImmutableArray<(BoardPos, ValidityExplanation)> GetPlayablePositions(GameState state, Card card)
    {
        // Unlike CanPlayCard, this throws instead of returning an empty or negative result.
        if (state.Step != GameStep.PlayerActionPhase)
        {
            throw new InvalidOperationException("It is not the player's turn to play a card.");
        }

        return PlayService.GetPlayablePositions(state, card);
    }

    /// <summary>
    /// Short-circuits, so PlayService is not consulted outside the action phase.
    /// </summary>
    public bool CanPlayCardAt(GameState state, Card card, BoardPos boardPosition) =>
        state.Step == GameStep.PlayerActionPhase && PlayService.CanPlayCardAt(state, card, boardPosition);

    public ImmutableArray<CardAbility> GetAbilities(GameState state, Card card)
    {
        if (state.Step != GameStep.PlayerActionPhase)
        {
            throw new InvalidOperationException("It is not the player's turn to play a card.");
        }

        return AbilityService.GetAbilities(state, card);
    }

    /// <summary>
    /// Asks whether one side may change the distribution of the current combat at all, while the
    /// overload below checks a single card against a damage delta.
    /// </summary>
    public bool CanModifyDamageDistribution(GameState state, bool onPlayerSide)
    {
        if (state.Step != GameStep.ThreatCombatDamageDistribution && state.Step != GameStep.PlayerCombatDamageDistributionAndEndTurnChecks)
        {
            throw new InvalidOperationException("It is not the player's turn to modify the damage distribution.");
        }

        return CombatService.CanModifyDistribution(state, state.Combat, onPlayerSide);
    }

    public bool CanModifyDamageDistribution(GameState state, Card card, int damageDelta)
    {
        if (state.Step != GameStep.ThreatCombatDamageDistribution && state.Step != GameStep.PlayerCombatDamageDistributionAndEndTurnChecks)
        {
            throw new InvalidOperationException("It is not the player's turn to modify the damage distribution.");
        }

        return CombatService.CanModifyDistribution(state.Combat, card, damageDelta);
    }

    public Card? GetCardDependedOn(GameState state, Card card)
    {
        // A negative DependencyID means the card depends on nothing, so null is returned without a
        // lookup.
        if (card.DependencyID < 0)
        {
            return null;
        }

        return CardService.GetCard(state, card.DependencyID);
    }

    public bool IsCardDependentOn(Card card, Card dependsOnCard) =>
        CardDependencyService.IsCardDependentOn(card, dependsOnCard);

    public ImmutableArray<Card> GetCardsInHandDependentOn(GameState state, Card card) =>
        CardDependencyService.GetCardsInHandDependentOn(state, card);
}
