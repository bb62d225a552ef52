/*
 * Splits what remains of the card's value range evenly over the remaining effects: min 6, max 9, 1
 * accrued and 2 effects give 2.5 to 4 per effect.
 */
namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    class EqualValueRangeRule : IEffectValueRangeRule
    {
        public (double, double) CalculateValueRangeOfNextEffect( EffectValueParameters parameters )
        {
            var effectMinValue = ( parameters.MinValue - parameters.AccruedValue ) / parameters.NumEffects;
            var effectMaxValue = ( parameters.MaxValue - parameters.AccruedValue ) / parameters.NumEffects;

            return (effectMinValue, effectMaxValue);
        }
    }
}
