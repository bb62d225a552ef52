using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources.Effects;
using System;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ResourcePerTurnIfUnitLocationEffectFactory : LocationEffectFactory<ResourcePerTurnIfUnitEffect>
	{
		private readonly Resource Resource;

		public ResourcePerTurnIfUnitLocationEffectFactory(IServiceProvider serviceProvider, Resource resource) : base(serviceProvider)
		{
			this.Resource = resource;
		}
	}
}
