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
            for (int i = 0; i < 100; i++)
            {
                list.Add(Math.Pow(gameParameters.ScalingFactorForNonGoldCosts, i));
            }
            this.CostValueMultiplerByAbsAmount = list.ToImmutableArray();
        }

        public double Value(ResourceAmount resourceAmount) => this.Value(Resource.Gold, resourceAmount.Gold) +
                                                              this.Value(Resource.Supplies, resourceAmount.Supplies) +
                                                              this.Value(Resource.Influence, resourceAmount.Influence);
    }
}
