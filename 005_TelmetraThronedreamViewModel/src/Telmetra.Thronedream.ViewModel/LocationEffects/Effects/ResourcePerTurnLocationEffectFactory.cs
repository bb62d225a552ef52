using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Resources.Effects;
using System;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ResourcePerTurnLocationEffectFactory : LocationEffectFactory
	{
		private readonly Resource Resource;

		public ResourcePerTurnLocationEffectFactory(IServiceProvider serviceProvider, Resource resource) : base(serviceProvider)
		{
			this.Resource = resource;
		}
	}
}
