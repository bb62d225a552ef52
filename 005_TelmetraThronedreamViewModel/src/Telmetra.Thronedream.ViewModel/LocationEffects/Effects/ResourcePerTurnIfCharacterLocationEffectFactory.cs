using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources.Effects;
using System;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ResourcePerTurnIfCharacterLocationEffectFactory : LocationEffectFactory<ResourcePerTurnIfCharacterEffect>
	{
		private readonly Resource Resource;

		public ResourcePerTurnIfCharacterLocationEffectFactory(IServiceProvider serviceProvider, Resource resource) : base(serviceProvider)
		{
			this.Resource = resource;
		}
	}
}
