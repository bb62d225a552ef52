/*
 * Effect value-range rule that sets no practical limit on the value of the next synthesized
 * effect.
 */
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using ImmutableEffectValueRange = System.ValueTuple<double, double>;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    /// <summary>
    /// Rule that allows values of any range
    /// </summary>
    internal class AnyValueRangeRule : IEffectValueRangeRule
    {
        /// <summary>
        /// Parameters are ignored; each call returns the fixed pair -10000 to 10000.
        /// </summary>
        public ImmutableEffectValueRange CalculateValueRangeOfNextEffect(EffectValueParameters parameters)
        {
            return new ImmutableEffectValueRange(-10000, 10000);
        }
    }
}
