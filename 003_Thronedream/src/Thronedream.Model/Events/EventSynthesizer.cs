/*
 * Builds a two-choice event for the current turn, passing an ImmutableRandom through every draw
 * and returning the advanced random with the result. The public SynthesizeEvent picks negative or
 * positive using weights from NegativeEventProbabilityCalculator. It sizes a value range from the
 * threat range or the resource generation rate and passes that range to the private overload. The
 * overload rescales the range for pivotal or ordinary turns, asks IEffectSynthesisService for each
 * choice's effects, may link each choice to a salient story character, and wraps everything in an
 * Event. If one sign yields no event, the other is tried once; null comes back when both fail.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Events
{
    /// <remarks>
    /// Threat / time = 1 ==> each turn increases threat by 1 and generates 1 event.
    /// 
    /// Negative events will be a a bit less strong, on average, to make the game beatable.
    /// 
    /// Note that resource generation is constant within a given time segment, so we can't 
    /// adjust event values based on resource generation variability within a time segment.
    /// </remarks>
    internal class EventSynthesizer : IEventSynthesizer
    {
        private readonly Logger Logger = Logger<EventService>.Instance;

        private readonly IGameParameters GameParameters;
        private readonly ICardService CardService;
        private readonly IProbabilityService ProbabilityService;
        private readonly IResourceService ResourceService;
        private readonly IThreatService ThreatService;
        private readonly IEffectSynthesisService EffectSynthesisService;
        private readonly PivotalTurnsIdentifier PivotalTurnsIdentifier;
        private readonly PositiveValueMultiplierConsoleVar PositiveValueMultiplier;
        private readonly NegativeValueMultiplerConsoleVar NegativeValueMultiplier;
        private readonly PositiveValueBaseConsoleVar PositiveValueBase;
        private readonly NegativeValueBaseConsoleVar NegativeValueBase;
        private readonly EventValuePivotalRelativeValueConsoleVar EventValuePivotalRelativeValue;
        private readonly NegativeEventProbabilityCalculator NegativeEventProbabilityCalculator;

        /// <summary>
        /// Each console variable class below carries its name, default and help text in its
        /// attribute; the synthesizer reads the injected instance's Value at each synthesis rather
        /// than caching it in the constructor.
        /// </summary>
        [ConsoleVar("Events_PositiveValueMultiplier", 0.1f, "For positive events, the value of the event is the player's resource generation rate (minimum the starting resources) by this multiplier.")]
        public class PositiveValueMultiplierConsoleVar : ConsoleVariableFloat { }

        [ConsoleVar("Events_NegativeValueMultiplier", 0.25f, "For negative events, the value of the event is the threat value by this multiplier.")]
        public class NegativeValueMultiplerConsoleVar : ConsoleVariableFloat { }

        [ConsoleVar("Events_PositiveValueBase", 1.18f, "For positive events, this is added to the value of the event after the multiplier is applied.")]
        public class PositiveValueBaseConsoleVar : ConsoleVariableFloat { }

        [ConsoleVar("Events_NegativeValueBase", 0f, "For negative events, this is added to the value of the event after the multiplier is applied.")]
        public class NegativeValueBaseConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// The private SynthesizeEvent derives its pivotal and ordinary multipliers from this ratio
        /// so that they average 1 over a pivotal cycle; the worked numbers are given there.
        /// </summary>
        [ConsoleVar("Events_RelativeValueOfPivotaltoNonPivotal", 1.5f, "The value of pivotal events is adjusted such that non-pivotal events are slightly less, and pivotal events are more, but overall maintaining the same average value. This variable defines the relative value of a pivotal event compared to a non-pivotal event.")]
        public class EventValuePivotalRelativeValueConsoleVar : ConsoleVariableFloat { }

        public EventSynthesizer(
            IGameParameters gameParameters,
            ICardService cardService,
            IProbabilityService probabilityService,
            IResourceService resourceService,
            IThreatService threatService,
            IEffectSynthesisService effectSynthesisService,
            PivotalTurnsIdentifier pivotalTurnsIdentifier,
            PositiveValueMultiplierConsoleVar positiveValueMultiplier,
            NegativeValueMultiplerConsoleVar negativeValueMultiplier,
            NegativeEventProbabilityCalculator negativeEventProbabilityCalculator,
            PositiveValueBaseConsoleVar positiveValueBase,
            NegativeValueBaseConsoleVar negativeValueBase,
            EventValuePivotalRelativeValueConsoleVar eventValuePivotalRelativeValue)
        {
            this.GameParameters = gameParameters;
            this.CardService = cardService;
            this.ProbabilityService = probabilityService;
            this.ResourceService = resourceService;
            this.ThreatService = threatService;
            this.EffectSynthesisService = effectSynthesisService;
            this.PivotalTurnsIdentifier = pivotalTurnsIdentifier;
            this.PositiveValueMultiplier = positiveValueMultiplier;
            this.NegativeValueMultiplier = negativeValueMultiplier;
            this.NegativeEventProbabilityCalculator = negativeEventProbabilityCalculator;
            this.PositiveValueBase = positiveValueBase;
            this.NegativeValueBase = negativeValueBase;
            this.EventValuePivotalRelativeValue = eventValuePivotalRelativeValue;
        }

        /// <summary>
        /// The returned random has advanced past every draw, including those of a failed first
        /// attempt, so callers must keep it. When neither sign produces effects for both choices,
        /// the event is null but the random is still advanced.
        /// </summary>
        public (Event?, ImmutableRandom) SynthesizeEvent(
            GameState state,
            ImmutableRandom random)
        {
            // First, let's establish the basic value of the event...
            // Either we'll end up making a negative event, or a positive event.
            // If a negative event, the total value (cost) of the event is based on the threat value.
            // If a positive event, the total value (gain) of the event is based on the resource
            // generation rate.

            // Begin synthesizing the event. We'll roll a probability to select positive vs. negative,
            // and then try to pick a value for the event, and the effects to go with it. If the given positive / negative
            // option doesn't lead to an event being successfully created, we'll try the other one (but we don't keep
            // trying endlessly, up to twice is our limit, because it can just keep hitting dead ends otherwise).

            var possibleSigns = new List<int>();
            // possibleSigns and weights are parallel lists. Index 0 is the negative sign with the
            // negative-event probability, and index 1 is the positive sign with its complement;
            // for example, 0.15 gives weights [0.15, 0.85].
            possibleSigns.Add(-1);
            possibleSigns.Add(1);

            var probability = this.NegativeEventProbabilityCalculator.CalculateProbability(state);
            var weights = new List<double>();
            weights.Add(probability);
            weights.Add(1.0 - probability);

            // After a failed attempt, the chosen sign and its weight are removed together, so the
            // second pass can only pick the other sign and the loop runs at most twice.
            while (possibleSigns.Count > 0)  // Max of 2
            {
                // NextDouble takes random by ref and replaces it with the advanced state, so the
                // next draw gets a fresh value.
                var outcome = random.NextDouble(ref random);
                var weightedIdx = this.ProbabilityService.WeightedOutcomeDefaultFirst(weights, outcome);
                var sign = possibleSigns[weightedIdx];

                double minValue, maxValue;

                if (sign < 0)
                {
                    // The negative range is the threat range scaled and then shifted; for example,
                    // threat range (8, 12) with multiplier 0.25 and base 0 gives (2, 3).
                    var threatValueRange = this.ThreatService.GetThreatValueRange(state);
                    minValue = threatValueRange.Item1;
                    maxValue = threatValueRange.Item2;

                    minValue *= this.NegativeValueMultiplier.Value;
                    maxValue *= this.NegativeValueMultiplier.Value;

                    minValue += this.NegativeValueBase.Value;
                    maxValue += this.NegativeValueBase.Value;
                }
                else
                {
                    // Choose a positive value for the event.
                    // The value of this event is based on the starting resource generation amount, or
                    // the player's current resource generation amount, whichever is greater

                    int startingResourceGenerationRate = GameParameters.InitialResourceGenerationAmount;
                    var (generation, _) = this.ResourceService.CalculateResourceGeneration(state);
                    // Math.Max keeps a generation rate below the starting one from shrinking the
                    // event. For example, initial 10 and converted total 20 give 20 * 0.1 + 1.18 =
                    // 3.18.
                    float baseAmountToAdd = Math.Max(startingResourceGenerationRate, generation.ConvertedTotal);
                    baseAmountToAdd *= PositiveValueMultiplier.Value;
                    baseAmountToAdd += PositiveValueBase.Value;

                    // The range is baseAmountToAdd plus or minus its
                    // EventValue_HalfRangeMultiplier fraction; 3.18 with a half-range multiplier
                    // of 0.5 spans 1.59 to 4.77.
                    minValue = baseAmountToAdd - baseAmountToAdd * GameParameters.EventValue_HalfRangeMultiplier;
                    maxValue = baseAmountToAdd + baseAmountToAdd * GameParameters.EventValue_HalfRangeMultiplier;
                }

                var (ev, randomFromWithin) = SynthesizeEvent(state, random, minValue, maxValue, sign > 0);
                // The inner call's random is kept even on failure, so the retry with the other
                // sign does not replay the same draws.
                random = randomFromWithin;
                if (ev != null)
                {
                    return (ev, random);
                }

                possibleSigns.RemoveAt(weightedIdx);
                weights.RemoveAt(weightedIdx);
            }

            return (null, random);
        }

        /// <summary>
        /// Shared rule instances for the loyalty-effect paths: AnyValueRangeRule bounds the first
        /// effect and ExactRemainderValueRangeRule bounds its paired remainder.
        /// </summary>
        private static readonly AnyValueRangeRule AnyValueRangeRule = new AnyValueRangeRule();
        private static readonly ExactRemainderValueRangeRule ExactRemainderValueRangeRule = new ExactRemainderValueRangeRule();

        /// <summary>
        /// Builds one event whose two choices each aim for an effect total within [minValue,
        /// maxValue] after pivotal scaling. When a loyalty flag is set on a non-pivotal turn, that
        /// choice gets a loyalty effect paired with a remainder instead of a plain signed effect.
        /// The method returns null, with the random advanced so far, as soon as either choice gets
        /// no effects.
        /// </summary>
        private (Event? sampleEvent, ImmutableRandom random) SynthesizeEvent(
            GameState state,
            ImmutableRandom random,
            double minValue,
            double maxValue,
            bool isPositive,
            bool firstChoiceHasLoyaltyEffect = false,
            bool secondChoiceHasLoyaltyEffect = false)
        {
            bool isPivotal = this.PivotalTurnsIdentifier.IsPivotalEventTurn(state.NumTurn);
            // With N = NumTurnsBetweenPivotalMoments and R = the relative value, pivotal turns
            // scale by N*R/(N+R-1) and other turns by N/(N+R-1). Since PivotalTurnsIdentifier
            // marks one turn in every N, the N multipliers sum to N. For N = 4 and R = 1.5, the
            // pivotal turn gets 6/4.5 ≈ 1.33 and each of the other three gets 4/4.5 ≈ 0.89.
            if (isPivotal)
            {
                // The average will remain the same, because we return turns after pivotal.
                // The overall prob for a given event. must equal 100% obviously.
                var multiplier = (float)this.GameParameters.NumTurnsBetweenPivotalMoments * this.EventValuePivotalRelativeValue.Value
                    / ((float)this.GameParameters.NumTurnsBetweenPivotalMoments + this.EventValuePivotalRelativeValue.Value - 1);

                minValue *= multiplier;
                maxValue *= multiplier;
            }
            else
            {
                var multiplier = (float)this.GameParameters.NumTurnsBetweenPivotalMoments
                    / ((float)this.GameParameters.NumTurnsBetweenPivotalMoments + this.EventValuePivotalRelativeValue.Value - 1);

                minValue *= multiplier;
                maxValue *= multiplier;
            }

            EffectSynthesisContext context;
            ImmutableArray<IEffect> choice1Effects;
            // The loyalty effect may take any value in the range. The callback then receives its
            // accrued value a and adds one effect whose range, set by
            // ExactRemainderValueRangeRule, is the range shifted down by a. For example, range 2
            // to 3 and a loyalty effect worth 5 leave -3 to -2, bringing the pair back to 2 to 3.
            if (firstChoiceHasLoyaltyEffect && !isPivotal)
            {
                context = new EffectSynthesisContext(
                    state,
                    EffectLocation.Event_LoyaltyEffect,
                    null);
                (choice1Effects, random) = EffectSynthesisService.SynthesizeEffects(random, context, 1, minValue, maxValue, 0, AnyValueRangeRule, (ImmutableRandom r, double a, EffectSynthesisContext c) =>
                {
                    // Pair up a negative effect with the positive one, or vice versa, using whatever remains
                    c = c.WithLocation(EffectLocation.Event_PositiveAndNegative);
                    (var remainder, r) = EffectSynthesisService.SynthesizeEffects(r, c, 1, minValue, maxValue, a, ExactRemainderValueRangeRule, null);
                    return (true, remainder, r);
                });
            }
            else
            {
                var location = isPositive ? EffectLocation.Event_Positive : EffectLocation.Event_Negative;
                if (isPivotal)
                {
                    location = isPositive ? EffectLocation.Event_Positive_Pivotal : EffectLocation.Event_Negative_Pivotal;
                }

                context = new EffectSynthesisContext(
                    state,
                    location,
                    null);
                (choice1Effects, random) = EffectSynthesisService.SynthesizeEffects(random, context, 1, minValue, maxValue, 0);
            }

            // An empty first choice ends this attempt, which makes the public SynthesizeEvent try
            // the other sign.
            if (choice1Effects.Length == 0)
            {
                return (null, random);
            }

            // The second choice is synthesized with the first choice's effects as peers; its
            // location is overwritten below, so the first choice's location does not carry over.
            context = context.WithPeerEffects(choice1Effects.ToImmutableList());

            ImmutableArray<IEffect> choice2Effects;
            if (secondChoiceHasLoyaltyEffect && !isPivotal)
            {
                context = context.WithLocation(EffectLocation.Event_LoyaltyEffect);
                (choice2Effects, random) = EffectSynthesisService.SynthesizeEffects(random, context, 1, minValue, maxValue, 0, AnyValueRangeRule, (ImmutableRandom r, double a, EffectSynthesisContext c) =>
                {
                    c = c.WithLocation(EffectLocation.Event_PositiveAndNegative);
                    (var remainder, r) = EffectSynthesisService.SynthesizeEffects(r, c, 1, minValue, maxValue, a, ExactRemainderValueRangeRule, null);
                    return (true, remainder, r);
                });
            }
            else
            {
                var location = isPositive ? EffectLocation.Event_Positive : EffectLocation.Event_Negative;
                if (isPivotal)
                {
                    location = isPositive ? EffectLocation.Event_Positive_Pivotal : EffectLocation.Event_Negative_Pivotal;
                }
                context = context.WithLocation(location);
                (choice2Effects, random) = EffectSynthesisService.SynthesizeEffects(random, context, 1, minValue, maxValue, 0);
            }

            if (choice2Effects.Length == 0)
            {
                return (null, random);
            }

            // -1 marks a choice with no related story character. It stays -1 when narrative is
            // off, when the choice's effects already target a Character card, or when no candidate
            // remains.
            int firstCharacterIdx = -1;
            int secondCharacterIdx = -1;
            if (state.NarrativeLevel != NarrativeLevel.None)
            {
                // Only pivotal turns at Legendary narrative level use the pivotal top-N count;
                // every other combination uses the non-pivotal count.
                int n = isPivotal && state.NarrativeLevel == NarrativeLevel.Legendary ? this.GameParameters.EventRelateFromTopNCharacters_Pivotal : this.GameParameters.EventRelateFromTopNCharacters_NonPivotal;

                // A choice whose effects already name a Character card is tied to that character,
                // so no random story character is picked for it.
                bool anyChoiceEffectRelatesToCard = choice1Effects.Any(e =>
                {
                    var specificCardEffect = e as ISpecificCardEffect;
                    return specificCardEffect != null && this.CardService.GetCard(state, specificCardEffect.SpecificCardID).CardType == CardType.Character;
                });
                if (!anyChoiceEffectRelatesToCard)
                {
                    (firstCharacterIdx, random) = GetRandomStoryCharacterIdx(state, random, n);
                }

                anyChoiceEffectRelatesToCard = choice2Effects.Any(e =>
                {
                    var specificCardEffect = e as ISpecificCardEffect;
                    return specificCardEffect != null && this.CardService.GetCard(state, specificCardEffect.SpecificCardID).CardType == CardType.Character;
                });
                // Passing firstCharacterIdx keeps both choices from relating to the same
                // character; when it is -1, nothing is excluded.
                if (!anyChoiceEffectRelatesToCard)
                {
                    (secondCharacterIdx, random) = GetRandomStoryCharacterIdx(state, random, n, firstCharacterIdx);
                }
            }

            // Polarity is the sign of the effect value only for single-effect choices, so one
            // effect worth -2.5 gives -1; a loyalty pair or any other multi-effect choice gets 0.
            int choice1Sign = choice1Effects.Length == 1 ? Math.Sign(choice1Effects.Sum(e => e.Value)) : 0;
            int choice2Sign = choice2Effects.Length == 1 ? Math.Sign(choice2Effects.Sum(e => e.Value)) : 0;

            var choice1 = new EventOutcome(
                relatedStoryCharacterIdx: firstCharacterIdx,
                firstSentence: "First Sentence",
                secondSentence: "Second Sentence",
                imageURL: "",
                effects: choice1Effects.Cast<IEventEffect>().ToImmutableArray(),
                relatedCharacters: ImmutableArray<IVisibleStoryElement>.Empty,
                relatedNonCharacterCards: ImmutableArray<IVisibleStoryElement>.Empty,
                polarity: choice1Sign);

            var choice2 = new EventOutcome(
                relatedStoryCharacterIdx: secondCharacterIdx,
                firstSentence: "First Sentence",
                secondSentence: "Second Sentence",
                imageURL: "",
                effects: choice2Effects.Cast<IEventEffect>().ToImmutableArray(),
                relatedCharacters: ImmutableArray<IVisibleStoryElement>.Empty,
                relatedNonCharacterCards: ImmutableArray<IVisibleStoryElement>.Empty,
                polarity: choice2Sign);

            var sampleEvent = new Event(
                isPivotal,
                text: "Event Text",
                imageID: null,
                outcomes: new[] { choice1, choice2 }.ToImmutableArray());

            return (sampleEvent, random);
        }

        /// <summary>
        /// Picks a character among the firstN most salient, weighted by saliency, and returns its
        /// index in state.StoryCharacters. For example, saliencies [5, 1, 3] with firstN 2 keep
        /// indices 0 and 2; excluding 0 leaves index 2.
        /// </summary>
        private (int idx, ImmutableRandom random) GetRandomStoryCharacterIdx(GameState state, ImmutableRandom random, int firstN, int excludeIdx = -1)
        {
            // The draw happens before the empty check, so the random advances even when -1 is
            // returned.
            var outcome = random.NextDouble(ref random);

            var characters = state.StoryCharacters.OrderByDescending(c => c.Saliency).Take(firstN).ToList();
            if (excludeIdx != -1)
            {
                // If the excluded character is not among the top N, Remove finds nothing and the
                // list is unchanged.
                characters.Remove(state.StoryCharacters[excludeIdx]);
            }

            if (characters.Count == 0)
            {
                return (-1, random);
            }

            var weights = characters.Select(c => c.Saliency).ToList();
            var idx = this.ProbabilityService.WeightedOutcomeDefaultFirst(weights, outcome);
            // IndexOf maps the chosen character from the sorted subset back to its position in the
            // full list.
            return (state.StoryCharacters.IndexOf(characters[idx]), random);
        }
    }
}
