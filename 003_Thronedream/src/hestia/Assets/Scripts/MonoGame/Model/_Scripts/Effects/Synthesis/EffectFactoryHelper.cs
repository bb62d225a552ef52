using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    internal class EffectFactoryHelper
    {
        /// <summary>
        /// Gets all effects given fixed unitValue piece. accounts for negative values
        /// </summary>
        /// <param name="unitValue">The unit value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="getEffectAtAmount">Gets effect at amount.</param>
        /// <param name="minAmount">Optional minimum amount.</param>
        /// <param name="maxAmount">Optional maximum cap.</param>
        /// <returns>Array of all generated effects</returns>
        public static ImmutableArray<IEffect> GetEffects(double unitValue, double minValue, double maxValue, Func<int, IEffect> getEffectAtAmount, int minAmount = int.MinValue, int maxAmount = int.MaxValue)
        {
            // An empty amount range yields no effects rather than an error, while invalid unit or
            // value arguments throw.
            if (minAmount > maxAmount)
            {
                return ImmutableArray<IEffect>.Empty;
            }

            if (unitValue == 0)
            {
                throw new ArgumentException(nameof(unitValue) + " must be non-zero", nameof(unitValue));
            }

            if (minValue > maxValue)
            {
                throw new ArgumentException(nameof(minValue) + " must be less than or equal to " + nameof(maxValue), nameof(minValue));
            }

            // Converts the value range into whole amounts whose value, amount * unitValue, stays
            // inside it. E.g. unitValue 2 with values 3 to 10 gives amounts 2 to 5. A negative
            // unitValue flips the rounding: unitValue -2 gives -2 and -5, which are swapped below
            // to -5..-2.
            var start = (int) (unitValue > 0 ? Math.Ceiling(minValue / unitValue) : Math.Floor(minValue / unitValue));
            var end = (int) (unitValue > 0 ? Math.Floor(maxValue / unitValue) : Math.Ceiling(maxValue / unitValue));

            if (start > end)
            {
                // Swap
                (start, end) = (end, start);
            }

            // After this check the amount ranges overlap, so the clamping below always leaves
            // start <= end.
            if (start > maxAmount || end < minAmount)
            {
                // Allowed min value is greater than maximum effect amount in range
                // Allowed max value is lower than minimum effect amount in range
                return ImmutableArray<IEffect>.Empty;
            }

            // Clamp
            start = Math.Min(Math.Max(start, minAmount), maxAmount);
            end = Math.Max(Math.Min(end, maxAmount), minAmount);

            IEffect[] effects;
            // Amount zero is skipped, so the array gets one slot fewer when the range spans zero.
            // E.g. -2..3 needs 5 slots; 0..0 gets one slot that is resized away.
            if (Math.Sign(start) == Math.Sign(end))
            {
                effects = new IEffect[end - start + 1];
            }
            else
            {
                effects = new IEffect[end - start];
            }

            var k = 0;
            for (var i = start; i <= end; i++)
            {
                if (i != 0)
                {
                    var effect = getEffectAtAmount.Invoke(i);
                    if (effect != null)
                    {
                        effects[k++] = effect;
                    }
                }
            }

            // Shrinks the array when getEffectAtAmount returned null for some amounts.
            if (k < effects.Length)
            {
                Array.Resize(ref effects, k);
            }

            return ImmutableArray.ToImmutableArray(effects);
        }

        /// <summary>
        /// Gets all effects given other value creation algorithm
        /// </summary>
        /// <param name="getValueForAmount">Function to get value for amount.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="getEffectAtAmount">The get effect at amount.</param>
        /// <param name="minAmount">Optional minimum cap.</param>
        /// <param name="maxAmount">Optional maximum cap.</param>
        /// <returns>Array of all generated effects</returns>
        public static ImmutableArray<IEffect> GetEffects(Func<int, double> getValueForAmount, double minValue, double maxValue, Func<int, IEffect> getEffectAtAmount, int minAmount, int maxAmount)
        {
            // Like the unitValue overload, but valid amounts are found by searching
            // getValueForAmount over minAmount..maxAmount. The amount bounds have no defaults
            // here.
            if (minAmount > maxAmount)
            {
                return ImmutableArray<IEffect>.Empty;
            }

            if (minValue > maxValue)
            {
                throw new ArgumentException(nameof(minValue) + " must be less than or equal to " + nameof(maxValue), nameof(minValue));
            }

            var xValues = GetAllX(getValueForAmount, minValue, maxValue, minAmount, maxAmount);

            var k = 0;
            var effects = new IEffect[xValues.Length];
            for (var i = 0; i < xValues.Length; i++)
            {
                var amount = xValues[i];
                // Amount zero is never turned into an effect.
                if (amount != 0)
                {
                    var effect = getEffectAtAmount.Invoke(amount);
                    if (effect != null)
                    {
                        effects[k++] = effect;
                    }
                }
            }

            if (k < effects.Length)
            {
                Array.Resize(ref effects, k);
            }

            return ImmutableArray.ToImmutableArray(effects);
        }

        /// <summary>
        /// Gets all X values in a given function that are within an X and Y range
        /// </summary>
        /// <param name="f">function</param>
        /// <param name="minfX">minimum allowed Y</param>
        /// <param name="maxfX">maximum allowed Y</param>
        /// <param name="minX">minimum allowed X</param>
        /// <param name="maxX">maximum allowed X</param>
        /// <returns></returns>
        public static ImmutableArray<int> GetAllX(Func<int, double> f, double minfX, double maxfX, int minX, int maxX)
        {
            if (f == null) throw new ArgumentNullException(nameof(f));

            if (minfX > maxfX)
            {
                throw new ArgumentException(nameof(minfX) + " must be less than or equal to " + nameof(maxfX), nameof(minfX));
            }

            if (minX > maxX)
            {
                throw new ArgumentException(nameof(minX) + " must be less than or equal to " + nameof(maxX), nameof(minX));
            }

            var xValues = new System.Collections.Generic.List<int>();
            // Endpoint values are computed once and passed down, so each recursion step only
            // evaluates f at its midpoint.
            GetAllX(f, minfX, maxfX, minX, maxX, f.Invoke(minX), f.Invoke(maxX), xValues);
            return ImmutableArray.ToImmutableArray(xValues);
        }

        /// <summary>
        /// Recursively gets all valid x-values of a function start
        /// </summary>
        /// <param name="f">function</param>
        /// <param name="minfX">minimum allowed Y</param>
        /// <param name="maxfX">maximum allowed Y</param>
        /// <param name="minX">minimum allowed X</param>
        /// <param name="maxX">maximum allowed X</param>
        /// <param name="fminX">minimum value of f</param>
        /// <param name="fmaxX">maximum value of f</param>
        /// <param name="xValues">final valid x-values</param>
        private static void GetAllX(Func<int, double> f, double minfX, double maxfX, int minX, int maxX, double fminX, double fmaxX, System.Collections.Generic.List<int> xValues)
        {
            // At width one or zero each endpoint is tested directly. The minX != maxX check stops
            // a single x from being added twice.
            if (Math.Abs(minX - maxX) <= 1)
            {
                if (fminX >= minfX && fminX <= maxfX)
                {
                    xValues.Add(minX);
                }

                if (minX != maxX && fmaxX >= minfX && fmaxX <= maxfX)
                {
                    xValues.Add(maxX);
                }

                return;
            }

            // Integer midpoint, e.g. 1 and 10 give 5. The right half then starts at halfX + 1.
            var halfX = (minX + maxX) / 2;
            var fHalf = f.Invoke(halfX);
            if (fHalf >= minfX && fHalf <= maxfX)
            {
                // When the midpoint and an endpoint are both in range, every x between them is
                // added without evaluating f. The result therefore relies on f being monotonic
                // over the range.
                if (fminX >= minfX && fminX <= maxfX)
                {
                    for (var i = minX; i <= halfX; i++)
                    {
                        xValues.Add(i);
                    }
                }
                else
                {
                    GetAllX(f, minfX, maxfX, minX, halfX, fminX, fHalf, xValues);
                }

                if (fmaxX >= minfX && fmaxX <= maxfX)
                {
                    for (var i = halfX + 1; i <= maxX; i++)
                    {
                        xValues.Add(i);
                    }
                }
                else
                {
                    GetAllX(f, minfX, maxfX, halfX + 1, maxX, f.Invoke(halfX + 1), fmaxX, xValues);
                }
            }
            else if ((fminX >= minfX && fminX <= maxfX) || (fminX <= minfX && minfX <= fHalf) ||
                     (fminX >= minfX && minfX >= fHalf))
            {
                // With the midpoint out of range, only one half is searched. The left half is
                // chosen when its endpoint is in range or its values cross minfX; otherwise the
                // right half is tried on the same test.
                GetAllX(f, minfX, maxfX, minX, halfX, fminX, fHalf, xValues);
            }
            else if ((fmaxX >= minfX && fmaxX <= maxfX) || (fmaxX <= minfX && minfX <= fHalf) ||
                     (fmaxX >= minfX && minfX >= fHalf))
            {
                GetAllX(f, minfX, maxfX, halfX, maxX, fHalf, fmaxX, xValues);
            }
        }
    }
}
