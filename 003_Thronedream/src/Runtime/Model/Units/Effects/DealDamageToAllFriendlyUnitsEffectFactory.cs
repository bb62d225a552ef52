/*
 * Produces self-damage effects for card synthesis whose value falls as Amount and the number of
 * the player's board locations grow. It refuses when a peer effect already deals damage to all
 * friendly units. GetValue serves both as the helper's way to choose amounts and as the value
 * stored on each created effect.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

class DealDamageToAllFriendlyUnitsEffectFactory(
    IConsoleVariables consoleVariables,
    IUnitService unitService,
    IZoneService zoneService
) : IEffectFactory
{
    [ConsoleVar(
        "Units_DealDamageToAllFriendlyUnits_ValueMultiplier",
        -1.5f,
        "The value / cost of dealing damage to all friendly units is X multiplied by this value multiplied by the number of locations on the board."
    )]
    private class ValueMultiplierConsoleVar : ConsoleVariableFloat { }

    private readonly IUnitService UnitService = unitService;
    private readonly IZoneService ZoneService = zoneService;
    private readonly ValueMultiplierConsoleVar ValueMultiplier =
        consoleVariables.GetVar<ValueMultiplierConsoleVar>();

    public List<IEffect> CreateEffects(
        double minValue,
        double maxValue,
        EffectSynthesisContext effectContext
    )
    {
        if (effectContext.PeerEffects.Any(e => e is DealDamageToAllFriendlyUnitsEffect))
        {
            return [];
        }

        ImmutableArray<Card> locationCards = ZoneService.GetCards(
            effectContext.State,
            CardType.Location,
            CardZone.Board,
            CardOwnershipQuery.Player
        );
        // Counted once per call and captured by both lambdas.
        int numLocations = locationCards.Length;
        return EffectFactoryHelper
            .GetEffects(
                amount => GetValue(amount, numLocations),
                minValue,
                maxValue,
                amount =>
                    new DealDamageToAllFriendlyUnitsEffect(
                        GetValue(amount, numLocations),
                        amount
                    ),
                1,
                32
            )
            .ToList();
    }

    private double GetValue(int amount, int numLocations)
    {
        // The default of -1.5 becomes 1.5 here.
        float multiplier = -ValueMultiplier.Value;
        float boardValueMultiplier = amount * multiplier;
        // Trace with defaults: Amount 2 passes 3 to CalculateValue. The result is negated and then
        // multiplied by the location count, so with no locations the value is zero.
        return -UnitService.CalculateValue(boardValueMultiplier) * numLocations;
    }
}
