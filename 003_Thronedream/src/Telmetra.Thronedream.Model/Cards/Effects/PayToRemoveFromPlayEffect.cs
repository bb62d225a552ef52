/*
 * Provides a paid ability that destroys its own card, and a factory that proposes cost variants
 * for it. Triggering first writes a history line, then moves the card out of play. For unit cards,
 * the factory offers one bribe per resource, priced from the unit's strength. For other cards, it
 * offers costs over the requested value range for each resource that a peer effect does not
 * forbid. When smoothing is on, candidates are weighted toward resources that threats have charged
 * least often.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Effects;

internal class PayToRemoveFromPlayEffect : AbilityEffectBase
{
    public override ResourceAmount Cost { get; }

    [Newtonsoft.Json.JsonIgnore]
    public override bool ExertsCard => false;

    public PayToRemoveFromPlayEffect(double value, string historyText, ResourceAmount cost) : base(value, historyText)
    {
        this.Cost = cost;
    }

    public override string GetDescription(EffectContext context)
    {
        return "Destroy this card";
    }

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        return new Core.Effects.PayToRemoveFromPlayEffectCore(Cost);
    }

    public override GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider)
    {
        // Condition cards are recorded as having "ended"; every other card type is recorded as
        // "was destroyed".
        state = AddHistoryText(state, card, serviceProvider, $" ['{card.Name}' {(card.CardType == CardType.LocalCondition || card.CardType == CardType.GlobalCondition ? "ended" : "was destroyed")}]");
        var zoneChangingService = serviceProvider.GetRequiredService<IZoneChangingService>();
        (state, _) = zoneChangingService.MoveCardToOutOfPlay(state, card, cardWasPlayed: true);
        return state;
    }

    public override IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent)
    {
        // The enriched copy keeps the value and cost and replaces only the history text with the
        // artifact content.
        return new PayToRemoveFromPlayEffect(Value, artifactContent, Cost);
    }
}

/// <summary>
/// The attribute supplies the key, a default of 1 (smoothing on) and the description.
/// </summary>
[ConsoleVar("Threats_UsingResourceCostSmoothing", 1, "If 1, applies a smoothing algorithm so that costs on threats are more balanced between the three resource types. 0 keeps the system completely random.")]
internal class UsingThreatCostRandomSmoothingConsoleVar : ConsoleVariableInt
{
}

internal class PayToRemoveFromPlayEffectFactory : IWeightedEffectFactory
{
    private readonly IGameParameters GameParameters;
    private readonly IResourceValuator ResourceValuator;
    private readonly IUnitService UnitService;
    /// <summary>
    /// Every Resource enum value, cached once, so the maximum count also covers resources that have
    /// no candidates.
    /// </summary>
    private static readonly ImmutableArray<Resource> AllResources = Enum.GetValues(typeof(Resource)).Cast<Resource>().ToImmutableArray();
    private readonly UsingThreatCostRandomSmoothingConsoleVar UsingThreatCostRandomSmoothing;

    public PayToRemoveFromPlayEffectFactory(IGameParameters gameParameters, IResourceValuator resourceValuator, IUnitService unitService, IConsoleVariables consoleVariables)
    {
        this.GameParameters = gameParameters;
        this.ResourceValuator = resourceValuator;
        this.UnitService = unitService;
        this.UsingThreatCostRandomSmoothing = consoleVariables.GetVar<UsingThreatCostRandomSmoothingConsoleVar>();
    }

    public List<Weighted<IEffect>> CreateWeightedEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        var effects = CreateEffects(minValue, maxValue, effectContext);
        // A value of 0 gives every candidate weight 1, so the choice is uniform.
        if (UsingThreatCostRandomSmoothing.Value == 0)
        {
            return effects.Select(e => new Weighted<IEffect>(e, 1)).ToList();
        }

        // Favour the resource types that threats have cost least often so far
        var counts = effectContext.State.NumResourceCostingEffectsInAllThreats;
        var maxCount = AllResources.Max(r => counts.GetAmount(r));
        // Weight is 1 + maxCount minus the count for the candidate's dominant resource. With
        // counts of 4, 1 and 2, the weights are 1, 4 and 3. The most-used resource gets 1, so for
        // non-negative counts no weight falls below 1. The cast holds because CreateEffects
        // produces only PayToRemoveFromPlayEffect.
        return effects.Select(e => new Weighted<IEffect>(e,
            1 + maxCount - counts.GetAmount(((PayToRemoveFromPlayEffect)e).Cost.DominantResource))).ToList();
    }

    /// <summary>
    /// Candidate values are negative, because a cost is a drawback, so the requested range is
    /// negated before use.
    /// </summary>
    private List<IEffect> CreateEffects(double inv_minValue, double inv_maxValue, EffectSynthesisContext effectContext)
    {
        var list = new List<IEffect>();

        if (effectContext.BaseCard.CardType == CardType.Unit)
        {
            // A unit gets at most one bribe: if a peer effect is already a
            // PayToRemoveFromPlayEffect, nothing is offered.
            if (!effectContext.PeerEffects.Any(e => e is PayToRemoveFromPlayEffect))
            {
                foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
                {
                    // The unit's value is the same for every resource; only the conversion to an
                    // amount differs. The amount is rounded up, so 2.1 becomes a cost of 3.
                    var calcUnitValue = this.UnitService.CalculateValue(effectContext.BaseCard.Strength) * this.GameParameters.ThreatUnitHavingBriveEvaluationMultiplier;
                    var monetized = this.ResourceValuator.ConvertToAmount(resource, calcUnitValue);
                    
                    // Every bribe carries the same fixed effect value from GameParameters,
                    // whatever its price.
                    list.Add(new PayToRemoveFromPlayEffect(this.GameParameters.ThreatUnitHavingBribeEffectValue, null, new ResourceAmount(resource, (int)Math.Ceiling(monetized))));
                }
            }
        }
        else
        {
            var preventedResources = IdentifyPreventedResources(effectContext);

            foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                if (preventedResources == null || !preventedResources.Contains(resource))
                {
                    var unitValue = this.ResourceValuator.ConvertToAmount(resource, 1);
                    // unitValue is the value of one unit of the resource, and the effect value is
                    // -unitValue * a. For example, unitValue 2 and amount 3 give a value of -6,
                    // which is why the range is passed as -max to -min.
                    list.AddRange(EffectFactoryHelper.GetEffects(
                        unitValue,
                        -inv_maxValue,
                        -inv_minValue,
                        a => new PayToRemoveFromPlayEffect(-unitValue * a, null, new ResourceAmount(resource, a)),
                        int.MinValue,
                        int.MaxValue));
                }
            }
        }


        return list;
    }

    /// <summary>
    /// Returns null when no peer restricts this effect, which the caller treats as "nothing
    /// prevented". Duplicate resources from the restricting peer are dropped.
    /// </summary>
    private static IReadOnlyList<Resource> IdentifyPreventedResources(EffectSynthesisContext effectContext)
    {
        List<Resource> preventedResources = null;
        foreach (var e in effectContext.PeerEffects)
        {
            if (e is IRestrictPayToRemoveFromPlayEffect restrictPayToRemoveFromPlayEffect)
            {
                if (preventedResources == null)
                {
                    preventedResources = new List<Resource>();
                }
                var restrictedResources = restrictPayToRemoveFromPlayEffect.PreventedResources;
                for (var x = 0; x < restrictedResources.Count; x++)
                {
                    var resource = restrictedResources[x];
                    if (!preventedResources.Contains(resource))
                    {
                        preventedResources.Add(resource);
                    }
                }
                // Only the first restricting peer is used; any later restricting peers are
                // ignored.
                break;
            }
        }

        return preventedResources;
    }
}
