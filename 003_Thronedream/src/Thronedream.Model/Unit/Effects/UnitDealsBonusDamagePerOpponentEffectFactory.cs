/*
 * Produces Berserker candidates with amounts from 1 to 32, allowing at most one Berserker per
 * card. GetValue raises the amount to the root coefficient and scales the result by the size of
 * the base multiplier. It then passes that product through CalculateValue and finally applies the
 * base multiplier's sign.
 */
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitDealsBonusDamagePerOpponentEffectFactory : IEffectFactory
{
    private readonly IUnitService UnitService;
    private readonly BaseValueMultiplierConsoleVar BaseValueMultiplier;
    private readonly ValueRootCoefficientConsoleVar ValueRootCoefficient;

    public UnitDealsBonusDamagePerOpponentEffectFactory(IUnitService unitService, IConsoleVariables consoleVariables)
    {
        UnitService = unitService;
        BaseValueMultiplier = consoleVariables.GetVar<BaseValueMultiplierConsoleVar>();
        ValueRootCoefficient = consoleVariables.GetVar<ValueRootCoefficientConsoleVar>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        // Only one instance of the effecct can be present at at time
        if (effectContext.PeerEffects.Any(e => e is UnitDealsBonusDamagePerOpponentEffect))
        {
            return new List<IEffect>();
        }
        return EffectFactoryHelper
            .GetEffects(a => GetValue(a), minValue, maxValue, amount => new UnitDealsBonusDamagePerOpponentEffect(GetValue(amount), amount), 1, 32)
            .ToList();
    }

    private double GetValue(int amount)
    {
        // The sign is applied outside CalculateValue, so CalculateValue receives a non-negative
        // input. With the defaults (base multiplier -2.25, coefficient 0.75), amount 16 gives
        // 16^0.75 = 8, then 8 * 2.25 = 18, so the value is -CalculateValue(18). A base multiplier
        // of zero gives Sign 0 and therefore a value of 0.
        return UnitService.CalculateValue(Math.Pow(amount, ValueRootCoefficient.Value) * Math.Abs(BaseValueMultiplier.Value)) * Math.Sign(BaseValueMultiplier.Value);
    }

    /// <summary>
    /// The default is negative, so with the defaults each Berserker amount carries a negative
    /// value.
    /// </summary>
    [ConsoleVar("Berserker_BaseValueMultiplier", -2.25f, "Base multiplier for the value/cost of the Berserker effect (per X) on threat units.")]
    private class BaseValueMultiplierConsoleVar : ConsoleVariableFloat
    { }

    [ConsoleVar("Berserker_ValueRootCoefficient", 0.75f, "The value of the Berserker effect is X^[this coefficient] x Berserker_BaseValueMultiplier.")]
    private class ValueRootCoefficientConsoleVar : ConsoleVariableFloat
    { }
}
