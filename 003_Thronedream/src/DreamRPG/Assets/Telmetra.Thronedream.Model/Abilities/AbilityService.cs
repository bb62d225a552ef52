/*
 * Builds the list of abilities that can be used on a card, and carries one out. GetAbilities first
 * offers a free Move for player-owned cards that can be moved. It then offers each ability effect
 * on a card in the active location deck or on the board that passes the exertion, affordability
 * and CanTrigger checks. UseAbility pays the cost, exerts the card if the ability requires it, and
 * then runs the ability's trigger on the updated state and card.
 */
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Abilities
{
    /// <summary>
    /// A service for getting card abilities.
    /// Note that we only return abilities e.g. where the mandatory cost is affordable, as users won't want to see things that can't happen
    /// </summary>
    internal class AbilityService : IAbilityService
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly ICardService CardService;
        private readonly IMovementService MovementService;
        private readonly IResourceService ResourceService;
        private readonly IEffectService EffectService;

        public AbilityService(
            IServiceProvider serviceProvider,
            ICardService cardService,
            IMovementService movementService,
            IResourceService resourceService,
            IEffectService effectService
        )
        {
            ServiceProvider = serviceProvider;
            CardService = cardService;
            MovementService = movementService;
            ResourceService = resourceService;
            EffectService = effectService;
        }

        public ImmutableArray<CardAbility> GetAbilities(GameState state, Card card)
        {
            // Each entry's id is abilities.Count at the time it is added, so ids equal list
            // indices: Move, when present, gets 0 and effects follow in order.
            List<CardAbility> abilities = [];
            if (card.IsOwnedByPlayer && MovementService.CanBeMoved(state, card))
            {
                // Positions come with their validity and become the input the player chooses from;
                // the trigger then uses p.Value, so a position must be supplied for Move.
                var validPositions = MovementService.GetPositionsMovableToWithValidity(state, card);
                abilities.Add(new CardAbility(
                    id: abilities.Count,
                    name: "Move",
                    cost: ResourceAmount.Free,
                    exertsCard: false,
                    additionalInput: validPositions,
                    (s, c, p) => MovementService.Move(s, c, p!.Value).Item1,
                    additionalInputInstruction: $"Choose location to move {card.Name} to",
                    getSpecificTargetInstruction: (t) => $"Move {card.Name} to {t.Name}"
                    ));
            }

            if (card.Zone is CardZone.ActiveLocationDeck or CardZone.Board)
            {
                // Note: We don't check for player access to the card, as the user can then decide whoever they want to use the ability
                var effectList = EffectService.GetEffects<IAbilityEffect>(state, card, false);
                for (int i = 0; i < effectList.Length; ++i)
                {
                    IAbilityEffect effect = effectList[i];
                    // Abilities that exert the card are skipped while the card is already exerted.
                    if (effect.ExertsCard && card.IsExerted)
                        continue;
                    if (!ResourceService.CanPayCost(state, effect.Cost))
                        continue;
                    // CanTrigger is checked last, after the cheaper exertion and cost checks.
                    if (!effect.CanTrigger(state, card, ServiceProvider))
                        continue;
                    // The lambda captures this iteration's effect; the displayed name is the
                    // effect written out for this specific card.
                    abilities.Add(new CardAbility(
                        id: abilities.Count,
                        name: EffectService.WriteEffect(state, card, effect),
                        cost: effect.Cost,
                        exertsCard: effect.ExertsCard,
                        additionalInput: AdditionalInput.Confirm,
                        (s, c, _) => effect.OnTrigger(s, c, ServiceProvider)));
                }
            }

            return [.. abilities];
        }

        public GameState UseAbility(GameState state, Card card, CardAbility ability, BoardPos? boardPosition)
        {
            // Step 1: Pay costs
            state = ResourceService.PayCost(state, ability.Cost);

            // Exertion follows payment and precedes the trigger, and the card returned by
            // ExertCard replaces the local one, so the trigger sees the exerted card.
            if (ability.ExertsCard)
                (state, card) = CardService.ExertCard(state, card);

            // Step 3: Trigger ability
            return ability.Trigger(state, card, boardPosition);
        }
    }
}
