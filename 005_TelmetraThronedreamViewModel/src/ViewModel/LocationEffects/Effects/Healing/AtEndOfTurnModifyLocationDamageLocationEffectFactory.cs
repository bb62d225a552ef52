/*
 * Works out the net end-of-turn change to a location's own damage and builds its view. Unlike the
 * typed factories, it scans the mixed effect list itself and takes two effect kinds. Damage
 * effects lower a signed total; repair effects raise it when they target this location or any
 * location and the location can be repaired. The total is then clamped to what the location can
 * actually absorb or rebuild. Its sign picks the damage or rebuild wording and icon; the header
 * states the unclamped total and the icon the clamped one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    namespace Effects
    {
        class AtEndOfTurnModifyLocationDamageLocationEffectFactory : LocationEffectFactory
        {
            
            private readonly IBoardService BoardService;
            private readonly ILocationService LocationService;

            public AtEndOfTurnModifyLocationDamageLocationEffectFactory(IServiceProvider serviceProvider)
                : base(serviceProvider)
            {
                BoardService = serviceProvider.GetRequiredService<IBoardService>();
                LocationService = serviceProvider.GetRequiredService<ILocationService>();
            }

            public override LocationEffectView CreateLocationEffect(GameState state, Card location,
                IReadOnlyList<(Card Card, IEffect Effect)> cardEffects)
            {
                // Signed net change: a negative value means the location will take damage, a
                // positive one means it will be rebuilt.
                int amount = 0;
                StringBuilder sb = null;
                for (int index = 0; index < cardEffects.Count; ++index)
                {
                    var (sourceCard, effect) = cardEffects[index];
                    if (effect is AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect)
                    {
                        var typedEffect = (AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect)effect;
                        amount -= typedEffect.Amount;
                
                        sb ??= new StringBuilder();
                        sb.Append($"\n- {sourceCard.Name}: Deal {typedEffect.Amount} damage");
                        continue;
                    }
                    
                    if (effect is AtEndOfTurnLocationRepairsDamageEffect)
                    {
                        var typedEffect = (AtEndOfTurnLocationRepairsDamageEffect) effect;
                        // A SpecificLocationID of -1 applies to whatever location is being viewed;
                        // any other value must equal this location's ID.
                        if (typedEffect.SpecificLocationID == -1 || typedEffect.SpecificLocationID == location.ID)
                        {
                            // A repair that cannot happen adds nothing to the total and is not
                            // listed.
                            if (LocationService.CanBeRepaired(state, location))
                            {
                                amount += typedEffect.Amount;
                
                                sb ??= new StringBuilder();
                                if (typedEffect.SpecificLocationID == -1)
                                    sb.Append($"\n- {sourceCard.Name}: Rebuild {typedEffect.Amount} damage");
                                else
                                    sb.Append($"\n- {sourceCard.Name}: Rebuild {typedEffect.Amount} damage at {location.Name}");
                            }
                        }
                    }
                }

                // The total only moves together with a tooltip line, so a nonzero total guarantees
                // sb is set; a damage and a repair of equal size cancel out to null.
                if (amount == 0)
                    return null;

                // Clamped: a rebuild of 5 at a location with Damage 2 becomes 2, and a net damage
                // of -4 where only 3 more can be dealt becomes -3.
                int damageToApply = amount;
                if (damageToApply > location.Damage)
                    damageToApply = location.Damage;
                else if (-damageToApply > LocationService.CalculateMaxRemainingDamageThatCanBeDealtToLocation(location))
                    damageToApply = -LocationService.CalculateMaxRemainingDamageThatCanBeDealtToLocation(location);

                // A location that is already fully rebuilt, or that cannot take more damage, has
                // nothing to show.
                if (damageToApply == 0)
                    return null;
                
                if (damageToApply < 0)
                {
                    sb.Insert(0, $"At the end of the turn, this location will sustain {-amount} damage.\n\nSources:");
                    // True only when clamped, e.g. -3 > -4, so the note names the 3 damage the
                    // location can still take.
                    if (damageToApply > amount)
                    {
                        sb.Append($"\n\nNote: This location can only take up to {-damageToApply} more damage.");
                    }
                    
                    return new LocationEffectView(
                        CreateTextAndIcons(damageToApply.ToString(), "resource:Icons/le-eot-loc-damage"),
                        sb.ToString()
                    );
                }
                    
                sb.Insert(0, $"At the end of the turn, this location will rebuild {amount} damage.\n\nSources:");
                // Mirrors the damage case: when a rebuild of 5 is clamped to 2, the note says that
                // 2 finishes the rebuild.
                if (damageToApply < amount)
                {
                    sb.Append($"\n\nNote: This location only needs to rebuild {damageToApply} damage to be fully rebuilt.");
                }
                
                return new LocationEffectView(
                    CreateTextAndIcons(damageToApply.ToString(), "resource:Icons/le-eot-loc-repair"),
                    sb.ToString()
                );
                

            }
        }
    }
}
