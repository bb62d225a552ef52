/*
 * Gives the next effect's range as the card's bounds minus the value already accrued, with no
 * reshaping.
 */
namespace Telmetra.Thronedream.Model.Effects.Synthesis;

using AllValues = (double, double);

internal class NonSkewedCardValueRangeRule : IEffectValueRangeRule
{
    public AllValues CalculateValueRangeOfNextEffect(EffectValueParameters parameters)
    {
        return (MinNext: parameters.MinValue - parameters.AccruedValue,
            MaxNext: parameters.MaxValue - parameters.AccruedValue);
    }
}
