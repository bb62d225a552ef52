/*
 * Registers view-model services in a dependency injection container, all as singletons, so each is
 * built once per container and shared. Every mapper is registered under the same
 * IStateChangeMapper interface. Each mapper's constructor arguments, such as ICardService, are
 * resolved from the same container. A new mapper type has to be added here as one more
 * registration line.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.ViewModel.LocationEffects;
using Telmetra.Thronedream.ViewModel.StateChanges.Mappers;

namespace Telmetra.Thronedream.ViewModel
{
    public static class ViewModelServices
    {
        public static void RegisterServices(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ILocationEffectService, LocationEffectService>();

            // Repeated registrations under one interface are all kept:
            // IEnumerable<IStateChangeMapper> resolves every mapper in registration order, while a
            // single IStateChangeMapper resolves only the last one.
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardCostModifiedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardExertedUnexertedStateChangesMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardMovedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardMovedToHandStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardPlayedToActiveConditionsStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardPlayedToBoardStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CardRemovedFromPlayStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, CharacterLoyaltyModifiedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, EffectProbabilityIncreasedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, HistoryTextStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, InNTurnsEffectTickedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, LocationDamagedRepairedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, ResourcesGeneratedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, ResourcesModifiedStateChangeMapper>();
            serviceCollection.AddSingleton<StateChanges.IStateChangeMapper, UnitModifyDamageStateChangeMapper>();

            // The two mapping services are singletons as well, so any mapper that depends on
            // IViewMappingService shares this one instance.
            serviceCollection.AddSingleton<IViewMappingService, ViewMappingService>();
            serviceCollection.AddSingleton<IStateChangeMappingService, StateChangeMappingService>();
        }
    }
}
