/*
 * Shifts the next effect's allowed range down by the value already accrued; min 2 and max 3 with 5
 * accrued give -3 to -2.
 */
using Telmetra.Thronedream.Model.Effects.Synthesis;

namespace Telmetra.Thronedream.Model.Events
{
    internal class ExactRemainderValueRangeRule : IEffectValueRangeRule
    {
        public (double, double) CalculateValueRangeOfNextEffect(EffectValueParameters parameters)
        {
            return (parameters.MinValue - parameters.AccruedValue, parameters.MaxValue - parameters.AccruedValue);
        }
    }
}
