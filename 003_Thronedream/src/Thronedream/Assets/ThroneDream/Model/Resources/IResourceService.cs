/*
 * Resource accounting on a game: adding resources, checking and paying a cost, and generation.
 * CalculateResourceGeneration returns a total with the effects that triggered, either for all
 * resources or for one resource. GenerateResources takes and returns a GameState, and the count
 * method tallies generating effects per resource type over a card list.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Resources
{
    interface IResourceService
    {
        GameState AddResource(GameState game, ResourceAmount amount);
        bool CanPayCost(GameState game, ResourceAmount cost);
        GameState PayCost(GameState game, ResourceAmount cost);
        (ResourceAmount Resources, ImmutableArray<ResourceEffectTriggerResult> TriggeredEffects) CalculateResourceGeneration(GameState state);
        GameState GenerateResources(GameState state);
        (ResourceAmount Resources, ImmutableArray<ResourceEffectTriggerResult> TriggeredEffects) CalculateResourceGeneration(GameState state, Resource resource);
        ResourceAmount CountNumResourceGeneratingEffectsForEachResourceType(IReadOnlyList<Card> cards);
    }
}
