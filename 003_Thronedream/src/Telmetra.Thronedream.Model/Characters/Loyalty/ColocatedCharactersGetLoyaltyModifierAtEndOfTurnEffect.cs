/*
 * Implements the Repulsive card effect: at the early end-of-turn step it changes the loyalty of
 * every other character sharing the card's board position by Amount. It is marked as mutually
 * exclusive with other loyalty effects, and loyalty effect factories check for that marker among
 * their peer effects before offering their own. The player-facing text depends on whether the host
 * card is a character, and GetLocationWeight scores each local condition location this effect
 * could be placed on.
 */
using System.Collections.Generic;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    [Obsolete("We need to rename this to ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffect on the next breaking release")]
    public class ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect : OnEndOfTurnEffectBase, IMutuallyExclusiveLoyaltyEffect, ILocalConditionLocationChoosingEffect
    {
        /// <summary>
        /// Passed to both the core conversion and each loyalty change, so its sign decides whether
        /// colocated characters lose or gain loyalty.
        /// </summary>
        [Obsolete("We need to remove this and assume -1 on the next breaking release")]
        public int Amount { get; }

        public ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect(double value, int amount) : base(value)
        {
            Amount = amount;
        }

        /// <summary>
        /// Computed from the type rather than stored, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public override EndOfTurnOrder Order => EndOfTurnOrder.Early;

        public override string GetDescription(EffectContext context) => "Repulsive";

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            switch (context.Card.CardType)
            {
                case CardType.LocalCondition:
                case CardType.Unit:
                    return _PlayerExplanations_NonCharacter;
                case CardType.Character:
                    return _PlayerExplanations_Character;
                default:
                    // Card types other than local condition, unit and character are not handled
                    // and throw.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The core keeps only Amount; the synthesis value is not carried over.
        /// </summary>
        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectCore(Amount);
        }

        /// <summary>
        /// State is threaded through each ModifyLoyalty call so later changes build on earlier
        /// ones; the host card itself is returned unchanged.
        /// </summary>
        public override (GameState, Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider)
        {
            IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
            ICharacterService characterService = serviceProvider.GetRequiredService<ICharacterService>();

            // Resident cards can include non-characters and the host card itself, and both are
            // filtered out below.
            ImmutableArray<Card> colocatedCharacters = boardService.GetResidentCards(state, card.BoardPosition);

            for (int i = 0; i < colocatedCharacters.Length; i++)
            {
                var colocatedCharacter = colocatedCharacters[i];
                if (colocatedCharacter.CardType == CardType.Character)
                {
                    if (colocatedCharacter != card) // This is a small optimization that assumes that this effect can only be on a non-character card, since otherwise we would need to worry about ephemeral cases where the character would lose loyalty before being really there (here we are assuming that characters arrive before effects from non-character cards apply)
                    {
                        (state, _) = characterService.ModifyLoyalty(state, colocatedCharacter, Amount);
                    }
                }
            }

            return (state, card);
        }

        /// <summary>
        /// Scores a candidate location: 1 if it carries a ResourcePerTurnIfCharacterEffect,
        /// otherwise 1000000, so a location without that effect gets a weight a million times
        /// larger.
        /// </summary>
        public double GetLocationWeight(GameState state, Card location, IServiceProvider serviceProvider)
        {
            foreach (IEffect effect in location.Effects)
            {
                // The first matching effect ends the search; how many effects match does not
                // matter.
                if (effect is ResourcePerTurnIfCharacterEffect)
                {
                    return 1;
                }
            }

            return 1000000;
        }

        /// <summary>
        /// Static, so every instance returns this same list object.
        /// </summary>
        private static readonly List<string> _PlayerExplanations_NonCharacter = new()
        {
            "<title>Repulsive</title> - At end of turn, characters in this location get -1 <loyalty>",
        };

        /// <summary>
        /// Used when the host is itself a character, hence the wording about other characters.
        /// </summary>
        private static readonly List<string> _PlayerExplanations_Character = new()
        {
            "<title>Repulsive</title> - At end of turn, other characters in the same location get -1 <loyalty>",
        };
    }
}
