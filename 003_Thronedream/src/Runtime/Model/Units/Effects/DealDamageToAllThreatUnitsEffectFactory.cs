/*
 * Produces all-enemy damage effects for card synthesis, with the unit service valuing each one
 * from Amount times a console-variable multiplier.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

class DealDamageToAllThreatUnitsEffectFactory(
    IUnitService unitService,
    IConsoleVariables consoleVariables
) : IEffectFactory
{
    [ConsoleVar(
        "Units_DealDamageToAllThreatUnits_ValueMultiplier",
        1.875f,
        "The value / cost of dealing damage to all threat units is X multiplied by this value."
    )]
    private class ValueMultiplierConsoleVar : ConsoleVariableFloat { }

    private readonly IUnitService UnitService = unitService;
    private readonly ValueMultiplierConsoleVar ValueMultiplier =
        consoleVariables.GetVar<ValueMultiplierConsoleVar>();

    public List<IEffect> CreateEffects(
        double minValue,
        double maxValue,
        EffectSynthesisContext effectContext
    )
    {
        // limit this effect from combining with itself or a resource effect
        if (
            effectContext.PeerEffects.Any(e =>
                e is IMutuallyExclusiveEffectOnActionCards || e is ResourceEffect
            )
        )
        {
            // DealDamageToAllThreatUnitsEffect implements IMutuallyExclusiveEffectOnActionCards,
            // so the interface test is what blocks a second copy; any peer with that interface
            // blocks it too.
            return [];
        }
        // The method group GetValue is both the helper's value function and the value given to
        // each created effect, so the two agree.
        return EffectFactoryHelper
            .GetEffects(
                GetValue,
                minValue,
                maxValue,
                amount => new DealDamageToAllThreatUnitsEffect(GetValue(amount), amount),
                1,
                32
            )
            .ToList();
    }

    private double GetValue(int amount)
    {
        // With the default of 1.875, Amount 4 passes 7.5 to CalculateValue.
        return UnitService.CalculateValue(amount * ValueMultiplier.Value);
    }
}
