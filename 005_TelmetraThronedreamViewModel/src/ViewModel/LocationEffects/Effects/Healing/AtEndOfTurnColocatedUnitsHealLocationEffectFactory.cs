/*
 * Builds the view for end-of-turn healing of units at a location. Each source's Amount is added to
 * the total and listed in the tooltip, and the total is shown beside the heal icon.
 */
using System.Collections.Generic;
using System.Text;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Units.Effects;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
    class AtEndOfTurnColocatedUnitsHealLocationEffectFactory : LocationEffectFactory<AtEndOfTurnColocatedUnitsHealEffect>
    {
        protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location,
            IReadOnlyList<(Card Card, AtEndOfTurnColocatedUnitsHealEffect Effect)> cardEffects)
        {
            int amount = 0;
            StringBuilder sb = null;
            for (int index = 0; index < cardEffects.Count; ++index)
            {
                var (sourceCard, effect) = cardEffects[index];
                amount += effect.Amount;
                
                sb ??= new StringBuilder();
                sb.Append($"\n- {sourceCard.Name}: Heal {effect.Amount} damage");
            }

            // Returns null with no sources or a zero total, which also means sb is set whenever
            // the Insert below runs; e.g. amounts 1 and 2 give a header of 3 damage each.
            if (amount == 0)
                return null;
            
            sb.Insert(0, $"At the end of the turn, friendly units in this location heal {amount} damage each.\n\nSources:");
            return new LocationEffectView(
                CreateTextAndIcons(amount.ToString(), "resource:Icons/le-eotheal"),
                sb.ToString()
                );
        }
    }
}
