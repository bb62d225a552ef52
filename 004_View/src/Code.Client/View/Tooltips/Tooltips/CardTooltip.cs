/*
 * A card tooltip that shows only after a card is set. SetCard stores the card and calls OnUpdate
 * so that a tooltip already showing is redrawn with it.
 */
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.View.Tooltips.Tooltips
{
    public class CardTooltip : Tooltip<CardTooltipControl>
    {
        private CardView CardView;

        public CardTooltip(CardTooltipControl cardTooltipControl, ITooltipManager manager)
            : base(cardTooltipControl, manager)
        {
        }

        public override void ShowTooltip()
        {
            if (CardView != null)
            {
                TooltipControl.ShowTooltip(this);
                TooltipControl.SetCard(CardView);
            }
        }

        public void SetCard(CardView card)
        {
            CardView = card;
            OnUpdate();
        }
    }
}
