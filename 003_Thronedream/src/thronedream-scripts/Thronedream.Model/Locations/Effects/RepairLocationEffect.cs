/*
 * A targeted on-play effect that repairs a player-owned location of the player's choice.
 * HasTargets and OnPlay use the same filter: player-owned locations on the board with damage above
 * zero that the location service says can be repaired. OnPlay hands the matching IDs to the
 * targetting service. The repair itself happens in OnTargetSelected, which clamps the amount to
 * the target's current damage. GetTargetInstruction applies the same clamp, so the prompt shows
 * the amount that will actually be repaired.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Locations.Effects
{

    internal class RepairLocationEffect : EffectBase, IOnPlayEffect, IMandatoryTargetOnPlayEffect, IOnTargetInteracted, IMutuallyExclusiveEffectOnActionCards
    {
        public int Amount { get; }

        public RepairLocationEffect(double value, int amount) : base(value)
        {
            Amount = amount;
        }
        
        /// <summary>
        /// Amount is an upper bound; see the clamp in OnTargetSelected.
        /// </summary>
        public override string GetDescription(EffectContext context) => $"Rebuild up to {Amount} damage from target location";

        public override IEffectCore ToEffectCore(EffectContext context)
            => new RepairLocationEffectCore(Amount);

        /// <summary>
        /// Stops at the first qualifying location. With no player locations on the board, it
        /// returns false.
        /// </summary>
        public bool HasTargets(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var zoneService = serviceProvider.GetRequiredService<IZoneService>();
            var locationService = serviceProvider.GetRequiredService<ILocationService>();
                
            var locations = zoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            for (int i = 0; i < locations.Length; i++)
            {
                if (locations[i].Damage > 0 && locationService.CanBeRepaired(state, locations[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When no location qualifies, no selection is started and the state comes back unchanged.
        /// </summary>
        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var zoneService = serviceProvider.GetRequiredService<IZoneService>();
            var locationService = serviceProvider.GetRequiredService<ILocationService>();

            var possibleTargets = new List<int>();
            var locations = zoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            for (int i = 0; i < locations.Length; i++)
            {
                var loc = locations[i];
                if (loc.Damage > 0 && locationService.CanBeRepaired(state, locations[i]))
                {
                    possibleTargets.Add(loc.ID);
                }
            }


            if (possibleTargets.Count > 0)
            {
                // Passes this effect to the targetting service together with the candidate IDs.
                state = serviceProvider.GetRequiredService<ITargettingService>().PlayerToSelectTargetCard(state, card,
                    possibleTargets.ToImmutableArray(), this,
                    instruction: "Select target location");
            }
            return state;
        }

        public GameState OnTargetSelected(GameState state, Card card, int targetID, IServiceProvider serviceProvider)
        {
            var targetCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, targetID);
            // Clamps the repair to the damage actually present. For example, a location with 2
            // damage and Amount 5 is repaired by 2.
            var repairAmount = Math.Min(targetCard.Damage, Amount);
            state = serviceProvider.GetRequiredService<ILocationService>().RepairLocation(state, targetCard, repairAmount).Item1;
            return state;
        }

        public string GetTargetInstruction(GameState state, Card card, int targetID, IServiceProvider serviceProvider)
        {
            var targetCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, targetID);
            // Uses the same clamp as OnTargetSelected, so the text matches the repair that will be
            // applied.
            var repairAmount = Math.Min(targetCard.Damage, Amount);
            return $"Repair {repairAmount} damage from {targetCard.Name}";
        }
    }
}
