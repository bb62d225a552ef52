/*
 * Converts resource amounts to a single numeric value and back. Gold is valued linearly at its
 * unit value. Other resources are also scaled by a power of a configured factor, precomputed in a
 * table indexed by absolute amount. ConvertToAmount inverts ValueOfAbsAmount by stepping up
 * through whole amounts and interpolating between the two that bracket the value.
 */
using Telmetra.Thronedream.Core;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Resources
{
    internal partial class ResourceValuator : IResourceValuator
    {
        private readonly IGameParameters GameParameters;
        private readonly ImmutableArray<double> CostValueMultiplerByAbsAmount;

        public ResourceValuator(IGameParameters gameParameters)
        {
            this.GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));

            List<double> list = new List<double>();
            // Entry i holds the factor raised to the power i, for i from 0 to 99, so non-gold
            // amounts must have an absolute value below 100 to index it.
            for (int i = 0; i < 100; i++)
            {
                list.Add(Math.Pow(gameParameters.ScalingFactorForNonGoldCosts, i));
            }
            this.CostValueMultiplerByAbsAmount = list.ToImmutableArray();
        }

        public double Value(ResourceAmount resourceAmount) => this.Value(Resource.Gold, resourceAmount.Gold) +
                                                              this.Value(Resource.Supplies, resourceAmount.Supplies) +
                                                              this.Value(Resource.Influence, resourceAmount.Influence);

        /// <summary>
        /// Negative amounts mirror positive ones. Example: with unit value 1 and factor 1.1, 2
        /// supplies are worth 1 * 2 * 1.21 = 2.42 and -2 supplies are worth -2.42.
        /// </summary>
        public double Value(Resource resource, int amount) => Math.Sign(amount) * this.ValueOfAbsAmount(resource, Math.Abs(amount));

        public double ConvertToAmount(Resource resource, double value)
        {
            var absValue = Math.Abs(value);
            var amount = 0;
            // Steps up while the next whole amount is still worth less than the target, stopping
            // early so that amount + 1 stays inside the table.
            while (amount < this.CostValueMultiplerByAbsAmount.Length - 2 && this.ValueOfAbsAmount(resource, amount + 1) < absValue)
            {
                amount++;
            }
            var lowValue = this.ValueOfAbsAmount(resource, amount);
            var highValue = this.ValueOfAbsAmount(resource, amount + 1);
            // Interpolates linearly within the bracketing step and restores the input's sign.
            // Example for gold at unit value 2 and value 5: amounts 1 and 2 are worth 2 and 4, and
            // amount 3 is worth 6, so the loop stops at 2 and the result is 2 + (5 - 4) / (6 - 4)
            // = 2.5.
            return Math.Sign(value) * (amount + (absValue - lowValue) / (highValue - lowValue));
        }

        private double ValueOfAbsAmount(Resource resource, int absAmount)
        {
            var unitValue = this.GameParameters.ResourceUnitValueBeforeScaling[resource];
            var multiplier = resource == Resource.Gold ? 1 : this.CostValueMultiplerByAbsAmount[absAmount];
            return unitValue * absAmount * multiplier;
        }
    }
}
