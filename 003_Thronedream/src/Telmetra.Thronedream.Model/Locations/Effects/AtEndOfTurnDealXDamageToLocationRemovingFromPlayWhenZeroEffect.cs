/*
 * Implements the Burn Down X end-of-turn effect. When the turn ends, it finds the location card at
 * the holder card's board position and deals Amount damage to it through the location service. If
 * that leaves the location's damage equal to its maximum, the holder card is moved out of play.
 * The model effect supplies display text and a player explanation, and hands a separate core
 * object to the core layer. Each service call returns a new GameState that must be carried forward
 * to the next call.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Telmetra.Thronedream.Model.Cards;
using System;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Zones;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    public class AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect : OnEndOfTurnEffectBase
    {
        public int Amount { get; }

        public AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect(double value, int amount)
            : base(value)
        {
            Amount = amount;
        }

        public override string GetDescription(EffectContext context)
        {
            return $"Burn Down {Amount}";
        }

        private static readonly List<string> _PlayerExplanations = new List<string>()
        {
            "<title>Burn Down X</title> - At end of turn, deal X damage to location. This card is destroyed if the location reaches 0<defense> and 0<control>."
        };
        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectCore();
        }

        public override (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var boardService = serviceProvider.GetRequiredService<IBoardService>();
            // Returns null when no location sits at the card's position; in that case nothing is
            // damaged and the inputs come back unchanged.
            var location = boardService.GetLocationCard(state, card.BoardPosition);

            if (location != null)
            {
                var locationService = serviceProvider.GetRequiredService<ILocationService>();
                (state, location) = locationService.DamageLocation(state, location, Amount);

                // The location returned by DamageLocation must be used here because this check
                // reads its new Damage. LocationService sets the maximum to Strength: with
                // Strength 6, Damage 4 and Amount 3, damage is clamped to 6 and the card is
                // removed.
                if (location.Damage == locationService.CalculateMaxDamageThatCanBeDealtToLocation(location))
                {
                    var zoneChangingService = serviceProvider.GetRequiredService<IZoneChangingService>();
                    (state, card) = zoneChangingService.MoveCardToOutOfPlay(state, card);
                }
            }

            return (state, card);
        }
    }
}
