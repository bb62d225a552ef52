/*
 * Builds a non-player condition card for the threat side, either local or global, from synthesized
 * effects. A weighted draw picks one of three condition patterns. Each pattern asks the effect
 * synthesis service for effects at its own effect location and rejects any result whose value
 * falls outside the range it was asked for. When a pattern is rejected, it is dropped and the draw
 * is repeated over the patterns that are left. Randomness is carried through the immutable
 * GameState: each step reads state.Random, writes the advanced generator back and returns the new
 * state along with the card, or null.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis
{
    internal class ThreatConditionCardSynthesisService : IThreatConditionCardSynthesisService
    {
        /// <summary>
        /// Default 5. Together with the maximum below, it sets the span from which Ongoing
        /// conditions draw their turn count.
        /// </summary>
        [ConsoleVar("Threat_ConditionOngoing_MinTurns", 5, "Minimum number of turns for ongoing threat conditions")]
        public class ThreatConditionOngoingMinTurnsConsoleVar : ConsoleVariableInt { }

        [ConsoleVar("Threat_ConditionOngoing_MaxTurns", 6, "Maximum number of turns for ongoing threat conditions")]
        public class ThreatConditionOngoingMaxTurnsConsoleVar : ConsoleVariableInt { }

        #region members
        /// <summary>
        /// Supplies the pattern weights, the timer turn weights and the value multipliers that
        /// scale the ranges for the removable patterns.
        /// </summary>
        private readonly IGameParameters GameParameters;
        private readonly IProbabilityService ProbabilityService;
        private readonly IEffectSynthesisService EffectSynthesisService;
        /// <summary>
        /// Receives a text summary of the values of the most recently built card. Nothing is
        /// written to it on a rejection.
        /// </summary>
        private readonly ThreatService.LastThreatCardValueStat LastThreatCardValueStat;
        private readonly ThreatConditionOngoingMinTurnsConsoleVar ThreatConditionOngoingMinTurns;
        private readonly ThreatConditionOngoingMaxTurnsConsoleVar ThreatConditionOngoingMaxTurns;
        #endregion

        #region constructors
        public ThreatConditionCardSynthesisService(
            IGameParameters gameParameters,
            IProbabilityService probabilityService,
            IEffectSynthesisService effectSynthesisService,
            ThreatService.LastThreatCardValueStat lastThreatCardValueStat,
            ThreatConditionOngoingMinTurnsConsoleVar threatConditionOngoingMinTurns,
            ThreatConditionOngoingMaxTurnsConsoleVar threatConditionOngoingMaxTurns)
        {
            GameParameters = gameParameters;
            ProbabilityService = probabilityService;
            EffectSynthesisService = effectSynthesisService;
            LastThreatCardValueStat = lastThreatCardValueStat;
            ThreatConditionOngoingMinTurns = threatConditionOngoingMinTurns;
            ThreatConditionOngoingMaxTurns = threatConditionOngoingMaxTurns;
        }
        #endregion

        /// <summary>
        /// Tries weighted patterns without replacement, so each pattern is attempted at most once.
        /// The returned state includes every random draw made, even when the card is null because
        /// all patterns failed.
        /// </summary>
        public (GameState, Card) GenerateThreatConditionCard(GameState state, int numEffects, double minValue, double maxValue, bool isLocal)
        {
            // An effect-less template used only as synthesis context. Each accepted card is
            // constructed fresh with its own effects.
            var baseCard = new Card(
                cardInd: -1,
                source: CardSource.Unknown,
                cardType: isLocal ? CardType.LocalCondition : CardType.GlobalCondition,
                isPlayerCard: false,
                cost: ResourceAmount.Free,
                effects: ImmutableArray<IEffect>.Empty);

            // Patterns and weights are kept as parallel lists, so the same index must be removed
            // from both.
            var weights = GameParameters.ThreatConditionRemovalWeights.Select(w => w.Element).ToList();
            var weightValues = GameParameters.ThreatConditionRemovalWeights.Select(w => w.Weight).ToList();

            while (weights.Count > 0)
            {
                int index = ProbabilityService.WeightedOutcomeDefaultFirst(weightValues, state.Random.NextDouble(out ImmutableRandom rng));
                var conditionPattern = weights[index];
                // The advanced generator must be stored before the helper runs. The helper reads
                // state.Random, and without this step it would reuse the number that chose the
                // pattern.
                state = state.WithRandom(rng);
                Card resultCard = null;

                // Ongoing
                if (conditionPattern == ConditionPattern.Ongoing)
                {
                    (state, resultCard) = GenerateThreatConditionCard_Ongoing(state, numEffects, minValue, maxValue, baseCard, isLocal);
                }
                else if (conditionPattern == ConditionPattern.OngoingRemovable)
                {
                    (state, resultCard) = GenerateThreatConditionCard_OngoingRemovable(state, numEffects, minValue, maxValue, baseCard, isLocal);
                }
                else if (conditionPattern == ConditionPattern.TimedRemovable)
                {
                    (state, resultCard) = GenerateThreatConditionCard_TimedRemovable(state, numEffects, minValue, maxValue, baseCard, isLocal);
                }
                else
                {
                    // Any pattern other than the three handled here aborts generation.
                    // ThreatConditionRemovalWeights may therefore only contain these three.
                    throw new InvalidOperationException();
                }

                // A null card means the helper rejected this attempt, so the pattern is discarded
                // and the draw is repeated.
                if (resultCard != null)
                    return (state, resultCard);

                // For example, with three patterns where Ongoing is drawn and fails, the next draw
                // is made over the remaining two, using their own weights.
                weights.RemoveAt(index);
                weightValues.RemoveAt(index);
            }

            // Reached when every pattern has failed, or at once if no pattern weights are
            // configured.
            return (state, null);
        }

        /// <summary>
        /// Accepts numEffects synthesized effects only if their total lies in the inclusive range
        /// [minValue, maxValue]. It then appends a timed effect whose on-play list holds a
        /// remove-from-play effect.
        /// </summary>
        private (GameState, Card) GenerateThreatConditionCard_Ongoing(GameState state, int numEffects, double minValue, double maxValue, Card baseCard, bool isLocal)
        {
            var effectLocation = isLocal ? EffectLocation.Threat_ConditionLocal_Ongoing : EffectLocation.Threat_ConditionGlobal_Ongoing;
            var context = new EffectSynthesisContext(state, effectLocation, baseCard);
            (var effects, var nextRng) = EffectSynthesisService.SynthesizeEffects(state.Random, context, numEffects, minValue, maxValue);
            state = state.WithRandom(nextRng);

            // An empty effect list sums to 0, so it is rejected whenever minValue is above 0.
            double totalValue = effects.Sum(e => e.Value);
            if (totalValue < minValue || totalValue > maxValue)
            {
                return (state, null);
            }

            // With the defaults 5 and 6, the bound passed is 6 - 5 + 1 = 2, and the minimum 5 is
            // added to the draw.
            int turns = state.Random.Next(ThreatConditionOngoingMaxTurns.Value - ThreatConditionOngoingMinTurns.Value + 1, out nextRng) + ThreatConditionOngoingMinTurns.Value;
            state = state.WithRandom(nextRng);
            // The timer effect is added after the total was taken, so its value is never counted
            // against the range.
            var untilRemovedEffect = new InNTurnsEffect(0, null, turns, ImmutableArray<IOnPlayEffect>.Empty.Add(new OnPlayRemoveFromPlayEffect()));
            effects = effects.Add(untilRemovedEffect);

            // Records only the synthesized total, without the appended timer effect.
            LastThreatCardValueStat.SetValue($"{(isLocal ? "Local" : "Global")} Condition, Ongoing: {totalValue}");

            return (state,
                new Card(
                    cardInd: -1,
                    source: CardSource.Unknown,
                    cardType: isLocal ? CardType.LocalCondition : CardType.GlobalCondition,
                    isPlayerCard: false,
                    cost: ResourceAmount.Free,
                    effects: effects));
        }

        /// <summary>
        /// Scales the range for the ongoing effects by the configured multiplier, but keeps the
        /// single removal effect in the unscaled range. For example, with min 10, max 20 and a
        /// multiplier of 1.5, the ongoing total must lie in 15 to 30 and the removal value in 10 to
        /// 20.
        /// </summary>
        private (GameState, Card) GenerateThreatConditionCard_OngoingRemovable(GameState state, int numEffects, double minValue, double maxValue, Card baseCard, bool isLocal)
        {
            double ongoingMinValue = minValue * GameParameters.ThreatConditionOngoingRemovableEffectsValueMultiplier;
            double ongoingMaxValue = maxValue * GameParameters.ThreatConditionOngoingRemovableEffectsValueMultiplier;

            var ongoingLocation = isLocal ? EffectLocation.Threat_ConditionLocal_Ongoing_Removable : EffectLocation.Threat_ConditionGlobal_Ongoing_Removable;
            var context = new EffectSynthesisContext(state, ongoingLocation, baseCard);
            (var ongoingEffects, var nextRng) = EffectSynthesisService.SynthesizeEffects(state.Random, context, numEffects, ongoingMinValue, ongoingMaxValue);
            state = state.WithRandom(nextRng);

            double totalValue = ongoingEffects.Sum(e => e.Value);
            if (totalValue < ongoingMinValue || totalValue > ongoingMaxValue)
            {
                return (state, null);
            }

            var removalLocation = isLocal ? EffectLocation.Threat_ConditionLocal_Removal : EffectLocation.Threat_ConditionGlobal_Removal;
            // Reuses the same state and template card, changing only the effect location.
            context = context.WithLocation(removalLocation);
            (var removalEffects, nextRng) = EffectSynthesisService.SynthesizeEffects(nextRng, context, 1, minValue, maxValue);
            state = state.WithRandom(nextRng);

            // One removal effect is requested; if none comes back, the whole card is rejected.
            if (removalEffects.Length == 0)
            {
                return (state, null);
            }

            if (removalEffects[0].Value < minValue || removalEffects[0].Value > maxValue)
            {
                // Removal effect is out of range
                return (state, null);
            }

            LastThreatCardValueStat.SetValue($"{(isLocal ? "Local" : "Global")} Condition, Ongoing: {totalValue}, Removal: {removalEffects[0].Value}");

            // The card's effects are the ongoing effects, followed by the single removal effect
            // last.
            ongoingEffects = ongoingEffects.Add(removalEffects[0]);
            return (state,
                new Card(
                    cardInd: -1,
                    source: CardSource.Unknown,
                    cardType: isLocal ? CardType.LocalCondition : CardType.GlobalCondition,
                    isPlayerCard: false,
                    cost: ResourceAmount.Free,
                    effects: ongoingEffects));
        }

        /// <summary>
        /// Draws a turn count by weight and widens the value range by (1 + turns × per-turn
        /// multiplier). For example, with turns 2, a multiplier of 0.25 and a range of 10 to 20,
        /// the range becomes 15 to 30. A turn count that fails is dropped and the others are tried.
        /// </summary>
        private (GameState, Card) GenerateThreatConditionCard_TimedRemovable(GameState state, int numEffects, double minValue, double maxValue, Card baseCard, bool isLocal)
        {
            // Get our weighted list of turns
            var weights = GameParameters.ThreatConditionOnTimerTurnWeights.Select(w => w.Element).ToList();
            var weightValues = GameParameters.ThreatConditionOnTimerTurnWeights.Select(w => w.Weight).ToList();
            while (weights.Count > 0)
            {
                // The advanced generator is passed straight into synthesis below and reaches state
                // only after that call.
                var index = ProbabilityService.WeightedOutcomeDefaultFirst(weightValues, state.Random.NextDouble(out ImmutableRandom rng));
                // The turn count is used as a number both in the range scaling and in the 3 -
                // turns argument further down.
                var turns = weights[index];

                // Adjust our value for the number of turns
                var triggeredMinValue = minValue * (1 + turns * GameParameters.ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn);
                var triggeredMaxValue = maxValue * (1 + turns * GameParameters.ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn);

                // Get our triggered effects
				var triggeredLocation = isLocal ? EffectLocation.Threat_ConditionLocal_OnTimer : EffectLocation.Threat_ConditionGlobal_OnTimer;
				var context = new EffectSynthesisContext(state, triggeredLocation, baseCard);
				(var triggeredEffects, rng) = EffectSynthesisService.SynthesizeEffects(rng, context, numEffects, triggeredMinValue, triggeredMaxValue);
				state = state.WithRandom(rng);

				double totalValue = triggeredEffects.Sum(e => e.Value);
                // If the total is outside the scaled range, control falls through and this turn
                // count is discarded.
                if (totalValue >= triggeredMinValue && totalValue <= triggeredMaxValue)
                {
                    // Get our removal effects
                    var removalLocation = isLocal ? EffectLocation.Threat_ConditionLocal_Removal : EffectLocation.Threat_ConditionGlobal_Removal;
                    context = context.WithLocation(removalLocation);
					(var removalEffects, rng) = EffectSynthesisService.SynthesizeEffects(rng, context, 1, minValue, maxValue);
					state = state.WithRandom(rng);

                    if (removalEffects.Length > 0 && removalEffects[0].Value >= minValue && removalEffects[0].Value <= maxValue)
                    {
                        var removalEffect = removalEffects[0];

                        // Add TriggerProbability
                        var onPlay = triggeredEffects.Add(new OnPlayRemoveFromPlayEffect()).Cast<IOnPlayEffect>().ToImmutableArray();
                        // The synthesized total is passed as the value, and the third argument is
                        // 3 - turns: turns 1 gives 2, and turns 2 gives 1.
                        var inNTurnsToTriggerProbability = new IncrementingProbabilityEffect(totalValue, null, 3 - turns, onPlay);

                        // Build and return the card
                        LastThreatCardValueStat.SetValue($"{(isLocal ? "Local" : "Global")} Condition, Triggered: {totalValue}, Removal: {removalEffect.Value}");

                        var type = isLocal ? CardType.LocalCondition : CardType.GlobalCondition;
                        // The card's effect order is the probability effect first, then the
                        // removal effect.
                        var card = new Card(-1, CardSource.Unknown, type, false, ResourceAmount.Free, ImmutableArray<IEffect>.Empty.Add(inNTurnsToTriggerProbability).Add(removalEffect));

                        return (state, card);
                    }
                }

                // Drops the failed turn count from both parallel lists so that their indexes stay
                // aligned.
                weights.RemoveAt(index);
                weightValues.RemoveAt(index);
            }

            // Every turn count failed. The state still carries the random draws already consumed.
            return (state, null);
        }

    }
}
