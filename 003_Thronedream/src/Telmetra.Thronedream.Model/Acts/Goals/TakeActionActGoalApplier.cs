/*
 * Turns the three TAKE_ACTION goal identifiers into goal cores for Gold, Supplies or Influence and
 * applies those cores to a game state. Tunable values arrive as one injected console-variable
 * object per act and resource, and each has its own empty subclass. The constructor files them
 * into read-only lookups keyed by resource: threat increase modifiers and completion threat deltas
 * go into arrays indexed by act, and costs go into one combined parameter per resource.
 * SynthesizeCore picks the resource from the identifier. ApplyGoalAsync fetches the card image
 * first, ApplyGoalUnenriched skips that step, and both finish in ApplyGoal.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using static Telmetra.Thronedream.Model.Acts.ActGoalApplierBase<Telmetra.Thronedream.Core.ActGoals.TakeActionActGoalCore>;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal partial class TakeActionActGoalApplier : ActGoalApplierBase<TakeActionActGoalCore>
    {
        /// <summary>
        /// Fetches card image data in ApplyGoalAsync before the goal is applied.
        /// </summary>
        private readonly IEnrichmentClient EnrichmentClient;
        private readonly IZoneChangingService ZoneChangingService;
        /// <summary>
        /// Each resource has four slots indexed by act number. Slot 0 is null and slots 1 to 3 hold
        /// the modifiers for acts 1, 2 and 3, so ThreatIncreaseModifiers[Resource.Supplies][2] is
        /// the act 2 Supplies modifier.
        /// </summary>
        private readonly FrozenDictionary<Resource, ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal>>> ThreatIncreaseModifiers;
        /// <summary>
        /// Same layout as ThreatIncreaseModifiers: null at index 0, then one completion threat
        /// delta for each of acts 1 to 3.
        /// </summary>
        private readonly FrozenDictionary<Resource, ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal>>> CompletionThreatDeltas;
        /// <summary>
        /// One combined parameter per resource, built from its three per-act cost values plus the
        /// act 3 value for goals that carry a win constraint.
        /// </summary>
        private readonly FrozenDictionary<Resource, ParameterByActAndWinConstraint> ResourceCostParams;

        /// <summary>
        /// None of the nested classes below adds members. Because each is its own type, the
        /// constructor can ask for every act-and-resource tunable separately by type. In each
        /// attribute the second argument matches the act number in the class name.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 1, "Gold")]
        public class ThreatIncreaseModifierAct1Gold : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 2, "Gold")]
        public class ThreatIncreaseModifierAct2Gold : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 3, "Gold")]
        public class ThreatIncreaseModifierAct3Gold : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }

        /// <summary>
        /// The Supplies modifiers use the same attribute arguments as the Gold ones and differ only
        /// in the resource name.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 1, "Supplies")]
        public class ThreatIncreaseModifierAct1Supplies : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 2, "Supplies")]
        public class ThreatIncreaseModifierAct2Supplies : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 3, "Supplies")]
        public class ThreatIncreaseModifierAct3Supplies : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }

        /// <summary>
        /// The Influence classes complete the nine threat modifiers, three acts for each of three
        /// resources, and every one of them has 1 as its first attribute argument.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 1, "Influence")]
        public class ThreatIncreaseModifierAct1Influence : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }
        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 2, "Influence")]
        public class ThreatIncreaseModifierAct2Influence : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }

        [ActGoalThreatIncreaseMultiplierByActAttribute(1, 3, "Influence")]
        public class ThreatIncreaseModifierAct3Influence : ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal> { }

        /// <summary>
        /// The completion delta attributes get the resource name through nameof, which yields the
        /// same "Gold", "Supplies" or "Influence" text that the modifier attributes spell out as
        /// literals. Their first argument is 0 in all nine.
        /// </summary>
        [ActGoalCompletionThreatDeltaByActAttribute(0, 1, nameof(ActGoalCompletionThreatDeltaOptions.Gold))]
        public class CompletionThreatDeltaAct1Gold : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 2, nameof(ActGoalCompletionThreatDeltaOptions.Gold))]
        public class CompletionThreatDeltaAct2Gold : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 3, nameof(ActGoalCompletionThreatDeltaOptions.Gold))]
        public class CompletionThreatDeltaAct3Gold : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }

        [ActGoalCompletionThreatDeltaByActAttribute(0, 1, nameof(ActGoalCompletionThreatDeltaOptions.Supplies))]
        public class CompletionThreatDeltaAct1Supplies : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 2, nameof(ActGoalCompletionThreatDeltaOptions.Supplies))]
        public class CompletionThreatDeltaAct2Supplies : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 3, nameof(ActGoalCompletionThreatDeltaOptions.Supplies))]
        public class CompletionThreatDeltaAct3Supplies : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }

        /// <summary>
        /// The Influence deltas fill the last entry of CompletionThreatDeltas, so all three
        /// resources have a complete set of acts 1 to 3.
        /// </summary>
        [ActGoalCompletionThreatDeltaByActAttribute(0, 1, nameof(ActGoalCompletionThreatDeltaOptions.Influence))]
        public class CompletionThreatDeltaAct1Influence : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 2, nameof(ActGoalCompletionThreatDeltaOptions.Influence))]
        public class CompletionThreatDeltaAct2Influence : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }
        [ActGoalCompletionThreatDeltaByActAttribute(0, 3, nameof(ActGoalCompletionThreatDeltaOptions.Influence))]
        public class CompletionThreatDeltaAct3Influence : ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal> { }

        /// <summary>
        /// The cost classes pass null to the base constructor. Their first attribute argument
        /// changes with act and resource; for Gold it is 13, 30 and 67 for acts 1 to 3.
        /// </summary>
        [ActGoalParamByActAttribute(13, 1, nameof(ActGoalCostOptions.Gold), null)]
        public class CostParamAct1Gold : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct1Gold() : base(null) { } }
        [ActGoalParamByActAttribute(30, 2, nameof(ActGoalCostOptions.Gold), null)]
        public class CostParamAct2Gold : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct2Gold() : base(null) { } }
        [ActGoalParamByActAttribute(67, 3, nameof(ActGoalCostOptions.Gold), null)]
        public class CostParamAct3Gold : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3Gold() : base(null) { } }
        /// <summary>
        /// Act 3 has a second cost class for each resource, used for the win-constrained case and
        /// named after the matching WithWinConstraint option. Its first argument, 51, is lower than
        /// the plain act 3 Gold value of 67.
        /// </summary>
        [ActGoalParamByActAttribute(51, 3, nameof(ActGoalCostOptions.GoldWithWinConstraint), null)]
        public class CostParamAct3GoldWithWinConstraint : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3GoldWithWinConstraint() : base(null) { } }

        /// <summary>
        /// Supplies follows the Gold pattern with 14, 28 and 67 across the acts, plus 55 for act 3
        /// with a win constraint.
        /// </summary>
        [ActGoalParamByActAttribute(14, 1, nameof(ActGoalCostOptions.Supplies), null)]
        public class CostParamAct1Supplies : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct1Supplies() : base(null) { } }
        [ActGoalParamByActAttribute(28, 2, nameof(ActGoalCostOptions.Supplies), null)]
        public class CostParamAct2Supplies : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct2Supplies() : base(null) { } }
        [ActGoalParamByActAttribute(67, 3, nameof(ActGoalCostOptions.Supplies), null)]
        public class CostParamAct3Supplies : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3Supplies() : base(null) { } }
        [ActGoalParamByActAttribute(55, 3, nameof(ActGoalCostOptions.SuppliesWithWinConstraint), null)]
        public class CostParamAct3SuppliesWithWinConstraint : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3SuppliesWithWinConstraint() : base(null) { } }

        /// <summary>
        /// Influence uses 11, 25 and 56 across the acts, plus 43 for act 3 with a win constraint.
        /// </summary>
        [ActGoalParamByActAttribute(11, 1, nameof(ActGoalCostOptions.Influence), null)]
        public class CostParamAct1Influence : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct1Influence() : base(null) { } }
        [ActGoalParamByActAttribute(25, 2, nameof(ActGoalCostOptions.Influence), null)]
        public class CostParamAct2Influence : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct2Influence() : base(null) { } }
        [ActGoalParamByActAttribute(56, 3, nameof(ActGoalCostOptions.Influence), null)]
        public class CostParamAct3Influence : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3Influence() : base(null) { } }
        [ActGoalParamByActAttribute(43, 3, nameof(ActGoalCostOptions.InfluenceWithWinConstraint), null)]
        public class CostParamAct3InfluenceWithWinConstraint : ActGoalParamsConsoleVar<TakeActionActGoal> { public CostParamAct3InfluenceWithWinConstraint() : base(null) { } }

        /// <summary>
        /// Every argument after the two services is one injected tunable, and the constructor sorts
        /// them into the three lookups. Adding an act or a resource therefore needs a new nested
        /// class, a new parameter here and a new entry in each lookup below.
        /// </summary>
        public TakeActionActGoalApplier(IServiceProvider serviceProvider,
                                        IEnrichmentClient enrichmentClient,
                                        IZoneChangingService zoneChangingService,
                                        ThreatIncreaseModifierAct1Gold act1GoldModifier,
                                        ThreatIncreaseModifierAct2Gold act2GoldModifier,
                                        ThreatIncreaseModifierAct3Gold act3GoldModifier,
                                        ThreatIncreaseModifierAct1Supplies act1SuppliesModifier,
                                        ThreatIncreaseModifierAct2Supplies act2SuppliesModifier,
                                        ThreatIncreaseModifierAct3Supplies act3SuppliesModifier,
                                        ThreatIncreaseModifierAct1Influence act1InfluenceModifier,
                                        ThreatIncreaseModifierAct2Influence act2InfluenceModifier,
                                        ThreatIncreaseModifierAct3Influence act3InfluenceModifier,
                                        CompletionThreatDeltaAct1Gold completionThreatDeltaAct1Gold,
                                        CompletionThreatDeltaAct2Gold completionThreatDeltaAct2Gold,
                                        CompletionThreatDeltaAct3Gold completionThreatDeltaAct3Gold,
                                        CompletionThreatDeltaAct1Supplies completionThreatDeltaAct1Supplies,
                                        CompletionThreatDeltaAct2Supplies completionThreatDeltaAct2Supplies,
                                        CompletionThreatDeltaAct3Supplies completionThreatDeltaAct3Supplies,
                                        CompletionThreatDeltaAct1Influence completionThreatDeltaAct1Influence,
                                        CompletionThreatDeltaAct2Influence completionThreatDeltaAct2Influence,
                                        CompletionThreatDeltaAct3Influence completionThreatDeltaAct3Influence,
                                        CostParamAct1Gold resourceCostParamAct1Gold,
                                        CostParamAct2Gold resourceCostParamAct2Gold,
                                        CostParamAct3Gold resourceCostParamAct3Gold,
                                        CostParamAct3GoldWithWinConstraint resourceCostParamAct3GoldWithWinConstraint,
                                        CostParamAct1Supplies resourceCostParamAct1Supplies,
                                        CostParamAct2Supplies resourceCostParamAct2Supplies,
                                        CostParamAct3Supplies resourceCostParamAct3Supplies,
                                        CostParamAct3SuppliesWithWinConstraint resourceCostParamAct3SuppliesWithWinConstraint,
                                        CostParamAct1Influence resourceCostParamAct1Influence,
                                        CostParamAct2Influence resourceCostParamAct2Influence,
                                        CostParamAct3Influence resourceCostParamAct3Influence,
                                        CostParamAct3InfluenceWithWinConstraint resourceCostParamAct3InfluenceWithWinConstraint)
            : base(serviceProvider)
        {
            // A null enrichment client or zone-changing service throws ArgumentNullException here,
            // at construction, rather than on first use.
            this.EnrichmentClient = enrichmentClient ?? throw new ArgumentNullException(nameof(enrichmentClient));
            this.ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));

            // The leading null fills index 0, so an act number from 1 to 3 indexes its modifier
            // directly. ToFrozenDictionary turns the three entries into a read-only map that
            // cannot change after construction.
            this.ThreatIncreaseModifiers = new Dictionary<Resource, ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal>>>()
            {
                { Resource.Gold, ImmutableArray.Create(null as ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal>, act1GoldModifier, act2GoldModifier, act3GoldModifier) },
                { Resource.Supplies, ImmutableArray.Create(null as ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal>, act1SuppliesModifier, act2SuppliesModifier, act3SuppliesModifier) },
                { Resource.Influence, ImmutableArray.Create(null as ActGoalThreatIncreaseModifierConsoleVar<TakeActionActGoal>, act1InfluenceModifier, act2InfluenceModifier, act3InfluenceModifier) }
            }.ToFrozenDictionary();

            // Built the same way as ThreatIncreaseModifiers, with the same null in slot 0.
            this.CompletionThreatDeltas = new Dictionary<Resource, ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal>>>()
            {
                { Resource.Gold, ImmutableArray.Create(null as ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal>, completionThreatDeltaAct1Gold, completionThreatDeltaAct2Gold, completionThreatDeltaAct3Gold) },
                { Resource.Supplies, ImmutableArray.Create(null as ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal>, completionThreatDeltaAct1Supplies, completionThreatDeltaAct2Supplies, completionThreatDeltaAct3Supplies) },
                { Resource.Influence, ImmutableArray.Create(null as ActGoalCompletionThreatDeltaConsoleVar<TakeActionActGoal>, completionThreatDeltaAct1Influence, completionThreatDeltaAct2Influence, completionThreatDeltaAct3Influence) }
            }.ToFrozenDictionary();

            // For each resource, CreateParameterByActAndWinConstraint receives the act 1, act 2
            // and act 3 costs, then the act 3 win-constraint cost, in that order.
            this.ResourceCostParams = new Dictionary<Resource, ParameterByActAndWinConstraint>()
            {
                { Resource.Gold, this.CreateParameterByActAndWinConstraint(resourceCostParamAct1Gold, resourceCostParamAct2Gold, resourceCostParamAct3Gold, resourceCostParamAct3GoldWithWinConstraint) },
                { Resource.Supplies, this.CreateParameterByActAndWinConstraint(resourceCostParamAct1Supplies, resourceCostParamAct2Supplies, resourceCostParamAct3Supplies, resourceCostParamAct3SuppliesWithWinConstraint) },
                { Resource.Influence, this.CreateParameterByActAndWinConstraint(resourceCostParamAct1Influence, resourceCostParamAct2Influence, resourceCostParamAct3Influence, resourceCostParamAct3InfluenceWithWinConstraint) }
            }.ToFrozenDictionary();
        }

        /// <summary>
        /// The Gold goal is named WEALTH here, while the other two use their resource names.
        /// Because the property has an expression body, each read builds a new array.
        /// </summary>
        public override System.Collections.Generic.IReadOnlyList<string> ActGoalIdentifiers => ImmutableArray.Create(
            $"TAKE_ACTION:WEALTH", $"TAKE_ACTION:SUPPLIES", $"TAKE_ACTION:INFLUENCE");

        /// <summary>
        /// Maps an identifier from ActGoalIdentifiers to its resource and wraps it in a core; for
        /// example, "TAKE_ACTION:SUPPLIES" gives a Supplies core named "Goal". Matching is exact
        /// and case-sensitive, and any other string, including null, reaches the discard arm and
        /// throws ArgumentException.
        /// </summary>
        public override TakeActionActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            var resource = actGoalIdentifier switch
            {
                "TAKE_ACTION:WEALTH" => Resource.Gold,
                "TAKE_ACTION:SUPPLIES" => Resource.Supplies,
                "TAKE_ACTION:INFLUENCE" => Resource.Influence,
                _ => throw new ArgumentException($"Unknown act goal identifier: {actGoalIdentifier}", nameof(actGoalIdentifier))
            };

            // Every core gets the card name "Goal", empty flavor text and a null image URL,
            // whatever its resource.
            var actGoalCore = new TakeActionActGoalCore(
                resource: resource,
                cardName: "Goal",
                cardFlavorText: "",
                cardImageUrl: null);

            return actGoalCore;
        }

        /// <summary>
        /// Awaits the enrichment client's download for the core's image URL, then passes that data
        /// and the unchanged withWinConstraint flag to ApplyGoal, which produces the resulting
        /// state.
        /// </summary>
        public override async Task<GameState> ApplyGoalAsync(GameState state, TakeActionActGoalCore actGoalCore, bool withWinConstraint)
        {
            var imageData = await this.EnrichmentClient.DownloadImageAsync(actGoalCore.CardImageUrl);
            return this.ApplyGoal(state, actGoalCore, imageData, withWinConstraint);
        }

        /// <summary>
        /// Runs the same ApplyGoal with null image data and no download step, so it completes
        /// synchronously.
        /// </summary>
        public override GameState ApplyGoalUnenriched(GameState state, TakeActionActGoalCore actGoalCore, bool withWinConstraint)
        {
            return this.ApplyGoal(state, actGoalCore, null, withWinConstraint);
        }
    }
}
