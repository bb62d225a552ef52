/*
 * Collects the effects acting at a location and turns them into views for display.
 * GetLocationEffects gathers the effects of the location card and of each resident card, pairing
 * each effect with its source. It then offers the whole list to each factory in a fixed order.
 * Each factory picks the effects it handles and returns a view or null, and the non-null views are
 * returned in factory order.
 */
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.ViewModel.Effects;
using Telmetra.Thronedream.ViewModel.LocationEffects.Effects;
using Telmetra.Thronedream.ViewModel.Assets.Code.Scripts.ViewModel.LocationEffects.Effects;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    class LocationEffectService : ILocationEffectService
    {

        private readonly IEffectService EffectService;
        private readonly ILocationService LocationService;
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;

        /// <summary>
        /// Fixed at construction; its order sets the order of the returned views.
        /// </summary>
        private readonly ImmutableArray<ILocationEffectFactory> LocationEffectFactories;

        public LocationEffectService(IServiceProvider serviceProvider,
            IEffectService effectService,
            ILocationService locationService,
            ILocationPillagedDeterminer locationPillagedDeterminer)
        {
            EffectService = effectService;
            LocationService = locationService;
            LocationPillagedDeterminer = locationPillagedDeterminer;

            // Some factory classes are listed more than once, each instance built with a different
            // argument such as a Resource value or a true/false flag; every instance is asked
            // separately for a view.
            LocationEffectFactories = new ILocationEffectFactory[]
            {
                new EntryPointLocationEffectFactory(),
                new Effects.ResourcePerTurnLocationEffectFactory(serviceProvider, Resource.Supplies),
                new Effects.ResourcePerTurnLocationEffectFactory(serviceProvider, Resource.Gold),
                new Effects.ResourcePerTurnLocationEffectFactory(serviceProvider, Resource.Influence),
                new Effects.ResourcePerTurnIfCharacterLocationEffectFactory(serviceProvider, Resource.Supplies),
                new Effects.ResourcePerTurnIfCharacterLocationEffectFactory(serviceProvider, Resource.Gold),
                new Effects.ResourcePerTurnIfCharacterLocationEffectFactory(serviceProvider, Resource.Influence),
                new Effects.ResourcePerTurnIfUnitLocationEffectFactory(serviceProvider, Resource.Supplies),
                new Effects.ResourcePerTurnIfUnitLocationEffectFactory(serviceProvider, Resource.Gold),
                new Effects.ResourcePerTurnIfUnitLocationEffectFactory(serviceProvider, Resource.Influence),
                new ColocatedUnitsDealLessDamageLocationEffectFactory(true),
                new ColocatedUnitsDealLessDamageLocationEffectFactory(false),
                new ColocatedUnitsDealModifiedDamageLocationEffectFactory(false),
                new AtEndOfTurnColocatedUnitsHealLocationEffectFactory(),
                new AtEOTColocatedUnitsTakeDamageLocationEffectFactory(),
                new ColocatedCharactersGetLoyaltyIncrementFirstTimeLocationEffectFactory(serviceProvider),
                new ColocatedCharactersGetLoyaltyModifierAtEndOfTurnLocationEffectFactory(),
                new AtEndOfTurnModifyLocationDamageLocationEffectFactory(serviceProvider),
                new DealDamageToAdjacentUnitAbilityLocationEffectFactory(),
                new HealResidentUnitDamageAbilityLocationEffectFactory(),
                new UnitsCannotMoveThroughLocationLocationEffectFactory()
            }.ToImmutableArray();
        }

        /// <summary>
        /// An empty residentCards list means only the location card's own effects are gathered.
        /// </summary>
        public ImmutableArray<LocationEffectView> GetLocationEffects(GameState state, Card location, IReadOnlyList<Card> residentCards)
        {
            // The location's effects are added first, then each resident's effects in list order;
            // factories walk this list in order, so their tooltips list sources in it.
            var cardEffects = new List<(Card Card, IEffect Effect)>();
            foreach (var effect in EffectService.GetEffects<IEffect>(state, location))
                cardEffects.Add((location, effect));
            for (int i = 0; i < residentCards.Count; i++)
            {
                foreach (var effect in EffectService.GetEffects<IEffect>(state, residentCards[i]))
                    cardEffects.Add((residentCards[i], effect));
            }

            var views = ImmutableArray.CreateBuilder<LocationEffectView>();
            for (int i = 0; i < LocationEffectFactories.Length; i++)
            {
                // Every factory gets the same full list, so an effect can feed more than one
                // factory's view if more than one factory accepts its type.
                var view = LocationEffectFactories[i].CreateLocationEffect(state, location, cardEffects);
                // A null return means the factory found nothing to show.
                if (view != null)
                    views.Add(view);
            }

            return views.ToImmutable();
        }
    }
}
