/*
 * Bleed: an end-of-turn effect that damages player units sharing its card's board position. When
 * OnEndOfTurn runs for the carrying card, it looks up every resident at that card's position. It
 * deals Amount to each player-owned unit other than the carrier, passing the game state through
 * each DamageUnit call. The description and explanation are fixed text, and the core built by
 * ToEffectCore carries no amount.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using static Telmetra.Thronedream.Model.Zones.ZoneService;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    public class AtEOTColocatedUnitsTakeDamageEffect : OnEndOfTurnEffectBase
    {
        /// <summary>
        /// Static and shared, so every instance returns the same list.
        /// </summary>
        static readonly List<string> _PlayerExplanations = new()
        {
            "<title>Bleed X</title> - At end of turn, deal X damage to player units here.",
        };
        

        public int Amount { get; }

        public AtEOTColocatedUnitsTakeDamageEffect(double value, int amount) : base(value)
        {
            Amount = amount;
        }

        public override string GetDescription(EffectContext context)
        {
            return $"Bleed {Amount}";
        }

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            var effectData = new AtEOTColocatedUnitsTakeDamageEffectCore();
            return effectData;
        }

        public override (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var boardService = serviceProvider.GetRequiredService<IBoardService>();
            var unitService = serviceProvider.GetRequiredService<IUnitService>();

            // Residents can include the carrier itself, which is why the loop skips it.
            var residents = boardService.GetResidentCards(state, card.BoardPosition);
            for(int i = 0; i < residents.Length; i++)
            {
                var resident = residents[i];
                if(resident == card)
                {
                    continue;
                }

                // Only player-owned units are hit. The state is reassigned each time, so later
                // hits build on earlier ones. The returned unit is discarded because the residents
                // array is not read again.
                if(resident.CardType == CardType.Unit && resident.IsOwnedByPlayer)
                {
                    (state, _) = unitService.DamageUnit(state, resident, Amount, card);
                }
            }

            // The carrier is never changed here, so it comes back as it was given.
            return (state, card);
        }
    }
}
