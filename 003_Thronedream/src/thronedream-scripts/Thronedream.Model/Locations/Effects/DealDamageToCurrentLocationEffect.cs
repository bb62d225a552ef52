/*
 * An on-play effect that damages the location sitting at the played card's own board position.
 * GetValue and the effect core carry only the amount.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class DealDamageToCurrentLocationEffect : EffectBase, IOnPlayEffect
    {
        public int Amount { get; }

        public DealDamageToCurrentLocationEffect(double value, int amount) : base(value)
        {
            Amount = amount;
        }
        
        public override string GetDescription(EffectContext context) => $"Deal {Amount} damage to location";

        public override IEffectCore ToEffectCore(EffectContext context)
            => new DealDamageToCurrentLocationEffectCore(Amount);

        /// <summary>
        /// The location is found from the played card's BoardPosition. If there is no location
        /// there, the state is returned unchanged.
        /// </summary>
        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var location = serviceProvider.GetRequiredService<IBoardService>().GetLocationCard(state, card.BoardPosition);
            if (location is not null)
            {
                // Only the updated game state (Item1) of the returned tuple is used.
                state = serviceProvider.GetRequiredService<ILocationService>().DamageLocation(state, location, Amount).Item1;
            }
            return state;
        }

    }
}
