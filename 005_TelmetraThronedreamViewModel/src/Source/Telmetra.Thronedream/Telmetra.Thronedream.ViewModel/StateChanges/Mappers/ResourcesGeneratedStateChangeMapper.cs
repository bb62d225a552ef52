/*
 * Expands each triggered resource effect into one entry per generated unit and sorts the entries
 * into three lists by the source card's type. ResourcesGeneratedViewStateChange receives the lists
 * in that order. Location and local-condition entries also carry the location view from the old
 * view state, and third-list entries carry the card ID.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class ResourcesGeneratedStateChangeMapper : StateChangeMapper<ResourcesGeneratedStateChange>
    {
        protected override IViewStateChange? MapStateChange(ResourcesGeneratedStateChange change, StateChangeContext context)
        {
            var locationResources = new List<(Resource resource, BoardPos prevPos, LocationView prevLoc)>();
            var unitResources = new List<(Resource resource, BoardPos prevPos)>();
            var resourceResources = new List<(Resource, BoardPos, int)>();

            for (int i = 0; i < change.TriggeredEffects.Count; i++)
            {
                var resource = change.TriggeredEffects[i];
                // Local conditions are grouped with locations, and each uses the previous location
                // view at its board position, read once per effect before the inner loop.
                if (resource.Card.CardType == Core.CardType.Location || resource.Card.CardType == Core.CardType.LocalCondition)
                {
                    var prevPos = resource.Card.BoardPosition!;
                    var prevLoc = context.OldViewState.BoardView[prevPos.Row, prevPos.Column].Location;

                    // Each unit of ConvertedTotal adds one entry with the same SingleResource. An
                    // effect generating 3 adds three identical entries, and a total of zero or
                    // less adds none.
                    for (int j = 0; j < resource.AmountGenerated.ConvertedTotal; j++)
                    {
                        locationResources.Add((resource.AmountGenerated.SingleResource, resource.Card.BoardPosition!, prevLoc));
                    }
                }
                else if (resource.Card.CardType == Core.CardType.GlobalCondition) 
                { 
                    // Global-condition entries go to the second list and hold only the resource
                    // and board position.
                    for(int j = 0; j < resource.AmountGenerated.ConvertedTotal; j++)
                    {
                        unitResources.Add((resource.AmountGenerated.SingleResource, resource.Card.BoardPosition!));
                    }
                }
                else
                {
                    // Every other card type goes to the third list, with the card ID added.
                    for (int j = 0; j < resource.AmountGenerated.ConvertedTotal; j++)
                    {
                        resourceResources.Add((resource.AmountGenerated.SingleResource, resource.Card.BoardPosition!, resource.Card.ID));
                    }
                }
            }

            return new ResourcesGeneratedViewStateChange(
                locationResources,
                unitResources,
                resourceResources
            );
        }
    }
}
