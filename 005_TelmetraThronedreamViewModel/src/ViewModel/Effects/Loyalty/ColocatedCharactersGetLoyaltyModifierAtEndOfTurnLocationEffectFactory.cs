/*
 * Builds the view for an end-of-turn loyalty change at a location. Each matching source adds one
 * tooltip line and lowers the total by exactly 1; the effect objects' own values are not read.
 */
using System.Collections.Generic;
using System.Text;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.ViewModel.LocationEffects;

namespace Telmetra.Thronedream.ViewModel.Effects
{
    class ColocatedCharactersGetLoyaltyModifierAtEndOfTurnLocationEffectFactory
        : LocationEffectFactory<ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect>
    {
        protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location,
            IReadOnlyList<(Card Card, ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect Effect)> cardEffects)
        {
            int amount = 0;
            StringBuilder sb = null;
            for (int index = 0; index < cardEffects.Count; ++index)
            {
                var (sourceCard, _) = cardEffects[index];
                // Three sources give an amount of -3, which the icon text shows as -3.
                amount--;
                
                sb ??= new StringBuilder();
                sb.Append("\n- " + sourceCard.Name + ": -1 loyalty");
            }

            // The total is zero only when there are no sources, since each source lowers it; this
            // also keeps sb from being null at the Insert below.
            if (amount == 0)
                return null;
            
            sb.Insert(0, $"At end of the turn, characters in this location get {amount:+#;-#;0} loyalty.\n\nSources:");
            
            return new LocationEffectView(
                CreateTextAndIcons((amount).ToString("+#;-#;0"), "resource:Icons/le-eot-loseloyalty"),
                sb.ToString()
            );
        }
    }
}
