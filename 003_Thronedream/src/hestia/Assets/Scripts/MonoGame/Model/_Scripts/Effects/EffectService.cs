/*
 * Finds, replaces, compares and renders the effects attached to cards. Edits never change the card
 * passed in; they return the result of card.WithEffects with a new effect array. Every lookup
 * follows the same two rules. A character at GameParameters.MaxCharacterLoyalty also exposes the
 * inner effect of each LoyaltyEffect wrapper. Unless the caller opts out, a pillaged location, or
 * a local condition on a pillaged location, yields no effects. Rendering goes through one private
 * helper that builds an EffectContext, asks the effect for its description and player
 * explanations, and then passes the description through TextService and the cost/exert prefixing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.Model.Effects
{
    internal class EffectService : IEffectService
    {
        /// <summary>
        /// Handed to every EffectContext built for rendering, so effects can resolve their own
        /// services.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        /// <summary>
        /// Only MaxCharacterLoyalty is read; it is the loyalty at which LoyaltyEffect wrappers
        /// expose their inner effect.
        /// </summary>
        private readonly IGameParameters GameParameters;
        private readonly IZoneService ZoneService;
        /// <summary>
        /// Maps a local condition's BoardPosition to the location card it sits on, for the pillage
        /// check.
        /// </summary>
        private readonly IBoardService BoardService;
        private readonly ITextService TextService;
        /// <summary>
        /// Decides whether a location's effects are suppressed; the lookups ask it about the card
        /// itself or about the location under a local condition.
        /// </summary>
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;

        public EffectService(
            IServiceProvider serviceProvider,
            IGameParameters gameParameters,
            IZoneService zoneService,
            IBoardService boardService,
            ITextService textService,
            ILocationPillagedDeterminer locationPillagedDeterminer)
        {
            this.ServiceProvider                = serviceProvider;
            this.GameParameters                 = gameParameters;
            this.ZoneService                    = zoneService;
            this.BoardService                   = boardService;
            this.TextService                    = textService;
            this.LocationPillagedDeterminer     = locationPillagedDeterminer;
        }

        /// <summary>
        /// ImmutableArray.Remove drops only the first equal entry and leaves the array as it is
        /// when the effect is absent. It does not look inside LoyaltyEffect wrappers.
        /// </summary>
        public Card RemoveEffect(Card card, IEffect effect)
        {
            var effects = card.Effects;
            var newEffects = effects.Remove(effect);
            return card.WithEffects(newEffects);
        }

        public Card ReplaceEffect(Card card, IEffect oldEffect, IEffect newEffect)
        {
            var effects = card.Effects;
            // Returns at the first match. Reference equality is tested before the loyalty wrapper
            // at the same index. If nothing matches, the card is returned unchanged.
            for (var i = 0; i < card.Effects.Length; i++)
            {
                if (card.Effects[i] == oldEffect)
                {
                    return card.WithEffects(effects.SetItem(i, newEffect));
                }

                // Found loyalty effect card
                if (card.CardType == CardType.Character && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                {
                    // A wrapper whose inner effect matches keeps its position and wrapper, and
                    // only its ActualEffect is swapped through WithActualEffect.
                    if (card.Effects[i] is LoyaltyEffect loyaltyEffect && loyaltyEffect.ActualEffect == oldEffect)
                    {
                        var newLoyaltyEffect = loyaltyEffect.WithActualEffect(newEffect);
                        return card.WithEffects(effects.SetItem(i, newLoyaltyEffect));
                    }
                }
            }

            return card;
        }

        /// <summary>
        /// Treats both arrays as multisets under IsSimilarTo rather than equality. For example, [A,
        /// B] and [B2, A2] match when A is similar to A2 and B is similar to B2.
        /// </summary>
        public bool AreSimilar(ImmutableArray<IEffect> effects, ImmutableArray<IEffect> otherEffects)
        {
            if (effects.Length == 0 && otherEffects.Length == 0)
            {
                return true;
            }

            if (effects.Length != otherEffects.Length)
            {
                return false;
            }

            // Each pass pairs the head of the first array with the first similar entry in the
            // second and removes both. When every pair is found, both arrays empty together, since
            // their lengths are equal. The reassignments touch only the local copies of the
            // value-type arrays.
            while (effects.Length > 0)
            {
                var effect = effects[0];
                var otherEffect = otherEffects.FirstOrDefault(e => e.IsSimilarTo(effect));
                if (otherEffect == null)
                {
                    return false;
                }

                effects = effects.RemoveAt(0);
                otherEffects = otherEffects.Remove(otherEffect);
            }

            return true;
        }

        public string WriteEffect(GameState state, string description, ResourceAmount cost = default(ResourceAmount), bool exertsCard = false)
        {
            description = TextService.HandleEmbeds(state, description);
            // The four output shapes: cost and exert give "cost, <exert> ⇒ text"; cost alone gives
            // "cost ⇒ text"; exert alone gives "<exert> ⇒ text"; with neither, the text is
            // returned bare. Embeds are resolved before the prefix is added, so the prefix's own
            // embed is left untouched.
            if (cost != ResourceAmount.Free)
            {
                if (exertsCard)
                {
                    return $"{TextEmbed.Resource(cost)}, <exert> ⇒ {description}";
                }

                return $"{TextEmbed.Resource(cost)} ⇒ {description}";
            }

            if (exertsCard)
            {
                return $"<exert> ⇒ {description}";
            }

            return description;
        }

        public string WriteEffect(GameState state, Card card, IEffect effect)
        {
            return this.WriteEffectAndPlayerExplanations(state, card, effect).Item1;
        }

        /// <summary>
        /// Returns (null, null) when the effect has no description; callers take that as "show
        /// nothing". Ability effects get their own cost and exert prefix, while other effects use
        /// the default cost and no exert.
        /// </summary>
        private (string, IReadOnlyList<string>) WriteEffectAndPlayerExplanations(GameState state, Card card, IEffect effect)
        {
            var effectContext = new EffectContext(state, card, ServiceProvider);
            // Computed before the description is checked, but dropped when the description is
            // null.
            var playerExplanation = effect.GetPlayerExplanation(effectContext);
            var description = effect.GetDescription(effectContext);
            if (description == null)
            {
                return (null, null);
            }

            if (effect is IAbilityEffect abilityEffect)
            {
                return (this.WriteEffect(state, description, abilityEffect.Cost, abilityEffect.ExertsCard), playerExplanation);
            }

            return (this.WriteEffect(state, description), playerExplanation);
        }

        public (string, string) WriteEffects(GameState state, Card card, ImmutableArray<IEffect> effects)
        {
            // A non-empty array with no explanations returns an empty string in the second slot
            // rather than null, because string.Join yields "".
            if (effects.Length == 0)
            {
                return (string.Empty, null);
            }

            var effectDescriptions = new System.Collections.Generic.List<string>();
            var playerExplanations = new System.Collections.Generic.List<string>();
            for (var i = 0; i < effects.Length; i++)
            {
                var effect = effects[i];
                var (effectDescription, playerExplanation) = this.WriteEffectAndPlayerExplanations(state, card, effect);
                // Explanations are collected only from effects that produce a description.
                if (effectDescription != null)
                {
                    effectDescriptions.Add(effectDescription);
                    if (playerExplanation != null)
                    {
                        for (var j = 0; j < playerExplanation.Count; j++)
                        {
                            // Null and empty explanations are skipped, and repeats across effects
                            // are kept once in first-seen order. For example, two effects that
                            // both explain "X" add one "X".
                            if (!string.IsNullOrEmpty(playerExplanation[j]) && !playerExplanations.Contains(playerExplanation[j]))
                            {
                                playerExplanations.Add(playerExplanation[j]);
                            }
                        }
                    }
                }
            }

            // Each description is wrapped in its own <e> tag and joined with no separator; the
            // explanations are joined with a centred underline rule between them.
            var sEffectList = string.Join("", effectDescriptions.Select(d => $"<e>{d}</e>"));
            var sPlayerExplanationsList = string.Join("\n<align=\"center\">________</align>\n\n", playerExplanations);

            return (sEffectList, sPlayerExplanationsList);
        }

        /// <summary>
        /// Returns default(T) when the card is suppressed by pillage or has no T effect;
        /// ignoreLocationPillagedCheck skips the suppression test.
        /// </summary>
        public T GetEffect<T>(GameState state, Card card, bool ignoreLocationPillagedCheck = false) where T : IEffect
        {
            if (!ignoreLocationPillagedCheck)
            {
                if (card.CardType == CardType.Location && LocationPillagedDeterminer.IsLocationPillaged(card))
                {
                    return default(T);
                }

                // Only a player-owned local condition on the Field is checked against the location
                // at its board position.
                if (card.CardType == CardType.LocalCondition && card.IsOwnedByPlayer && card.Zone == CardZone.Field)
                {
                    var locationCard = BoardService.GetLocationCard(state, card.BoardPosition);
                    if (locationCard != null && LocationPillagedDeterminer.IsLocationPillaged(locationCard))
                    {
                        return default(T);
                    }
                }
            }

            // Scans in array order and returns the first hit. At each index the wrapper itself is
            // tested as T before its inner effect.
            for (var i = 0; i < card.Effects.Length; i++)
            {
                var effect = card.Effects[i];
                if (effect is T typedEffect)
                {
                    return typedEffect;
                }

                // Found loyalty effect card
                if (card.CardType == CardType.Character && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                {
                    if (card.Effects[i] is LoyaltyEffect loyaltyEffect)
                    {
                        effect = loyaltyEffect.ActualEffect;
                        if (effect is T typedLoyaltyEffect)
                        {
                            return typedLoyaltyEffect;
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Same suppression rules as GetEffect, but it collects every match instead of the first.
        /// </summary>
        public ImmutableArray<T> GetEffects<T>(GameState state, Card card, bool ignoreLocationPillagedCheck = false) where T : IEffect
        {
            if (!ignoreLocationPillagedCheck)
            {
                if (card.CardType == CardType.Location && LocationPillagedDeterminer.IsLocationPillaged(card))
                {
                    return ImmutableArray<T>.Empty;
                }

                if (card.CardType == CardType.LocalCondition && card.IsOwnedByPlayer && card.Zone == CardZone.Field)
                {
                    var locationCard = BoardService.GetLocationCard(state, card.BoardPosition);
                    if (locationCard != null && LocationPillagedDeterminer.IsLocationPillaged(locationCard))
                    {
                        return ImmutableArray<T>.Empty;
                    }
                }
            }

            var typedEffects = new System.Collections.Generic.List<T>();

            for (var i = 0; i < card.Effects.Length; i++)
            {
                var effect = card.Effects[i];
                if (effect is T typedEffect)
                {
                    typedEffects.Add(typedEffect);
                }

                // Found loyalty effect card
                if (card.CardType == CardType.Character && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                {
                    // This test also runs when the wrapper itself was already added as a T, so
                    // such a wrapper contributes both itself and its inner effect.
                    if (card.Effects[i] is LoyaltyEffect loyaltyEffect)
                    {
                        effect = loyaltyEffect.ActualEffect;
                        if (effect is T typedLoyaltyEffect)
                        {
                            typedEffects.Add((typedLoyaltyEffect));
                        }
                    }
                }
            }

            return typedEffects.ToImmutableArray();
        }

        /// <summary>
        /// Gathers T effects from every card ZoneService reports in play for the ownership query,
        /// skipping suppressed cards one at a time.
        /// </summary>
        public ImmutableArray<T> GetEffectsInPlay<T>(GameState state, bool ignoreLocationPillagedCheck, CardOwnershipQuery ownershipQuery) where T : IEffect
        {
            var typedEffects = new System.Collections.Generic.List<T>();

            var cardsInPlay = ZoneService.GetCardsInPlay(state, ownershipQuery);
            for (var i = 0; i < cardsInPlay.Length; i++)
            {
                var card = cardsInPlay[i];
                if (!ignoreLocationPillagedCheck && card.CardType == CardType.Location && LocationPillagedDeterminer.IsLocationPillaged(card))
                {
                    continue;
                }

                // Unlike the single-card lookups, any in-play local condition is checked, whatever
                // its owner or zone.
                if (!ignoreLocationPillagedCheck && card.CardType == CardType.LocalCondition)
                {
                    var locationCard = BoardService.GetLocationCard(state, card.BoardPosition);
                    if (locationCard != null && LocationPillagedDeterminer.IsLocationPillaged(locationCard))
                    {
                        continue;
                    }
                }

                for (var j = 0; j < card.Effects.Length; j++)
                {
                    var effect = card.Effects[j];
                    // The inner loyalty effect is examined only when the wrapper itself is not a
                    // T, so each wrapper adds at most one entry.
                    if (effect is T typedEffect)
                    {
                        typedEffects.Add(typedEffect);
                    }
                    else if (card.CardType == CardType.Character && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                    {
                        // Found loyalty effect card
                        if (card.Effects[j] is LoyaltyEffect loyaltyEffect)
                        {
                            effect = loyaltyEffect.ActualEffect;
                            if (effect is T typedLoyaltyEffect)
                            {
                                typedEffects.Add((typedLoyaltyEffect));
                            }
                        }
                    }
                }
            }

            return typedEffects.ToImmutableArray();
        }

        /// <summary>
        /// Same selection as GetEffectsInPlay, but each effect is paired with its card; a card
        /// appears once for each matching effect.
        /// </summary>
        public ImmutableArray<(Card, T)> GetCardEffectsInPlay<T>(GameState state, bool ignoreLocationPillagedCheck, CardOwnershipQuery ownershipQuery) where T : IEffect
        {
            var typedEffects = new System.Collections.Generic.List<(Card, T)>();

            var cardsInPlay = ZoneService.GetCardsInPlay(state, ownershipQuery);
            for (var i = 0; i < cardsInPlay.Length; i++)
            {
                var card = cardsInPlay[i];
                if (!ignoreLocationPillagedCheck && card.CardType == CardType.Location && LocationPillagedDeterminer.IsLocationPillaged(card))
                {
                    continue;
                }

                if (!ignoreLocationPillagedCheck && card.CardType == CardType.LocalCondition)
                {
                    var locationCard = BoardService.GetLocationCard(state, card.BoardPosition);
                    if (locationCard != null && LocationPillagedDeterminer.IsLocationPillaged(locationCard))
                    {
                        continue;
                    }
                }

                for (var j = 0; j < card.Effects.Length; j++)
                {
                    var effect = card.Effects[j];
                    if (effect is T typedEffect)
                    {
                        typedEffects.Add((card, typedEffect));
                    }
                    else if (card.CardType == CardType.Character && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                    {
                        // Found loyalty effect card
                        if (card.Effects[j] is LoyaltyEffect loyaltyEffect)
                        {
                            effect = loyaltyEffect.ActualEffect;
                            if (effect is T typedLoyaltyEffect)
                            {
                                typedEffects.Add((card, typedLoyaltyEffect));
                            }
                        }
                    }
                }
            }

            return typedEffects.ToImmutableArray();
        }
    }
}
