/*
 * Keeps a row of card controls in step with a list of card views, reusing slot containers across
 * updates and hiding spare ones instead of removing them. Cards holds the list from the last
 * Update, and IndexOf maps a card ID to its slot through that list, so every highlight and
 * animation targets slots as of the most recent Update. Play, discard and add are DOTween
 * sequences driving inline styles. Play and discard leave the slot at zero width and the card
 * still in Cards until the next Update restores the layout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    /// <summary>
    /// The player's hand: a row of cards whose slots shrink together when the hand is full.
    /// </summary>
    public class HandControl : UIControl
    {
        private readonly IViewParameters ViewParameters;
        private readonly IMouseHandlerService MouseHandlerService;
        private readonly IImageCache ImageCache;
        private readonly CardTooltipControl CardTooltipControl;
        private readonly VisualElement CardsPanel;

        /// <summary>
        /// CardContainers and CardControls grow in step and never shrink: index i in each is one
        /// slot, and slot i shows Cards[i] while i is below Cards.Count.
        /// </summary>
        private readonly List<VisualElement> CardContainers = new List<VisualElement>();
        private readonly List<CardControl> CardControls = new List<CardControl>();
        /// <summary>
        /// The list from the last Update. AnimateCardAdded replaces it with a copy that has the new
        /// card appended.
        /// </summary>
        private IReadOnlyList<CardView> Cards = new List<CardView>();

        public event Action<CardView> MouseEntered;
        public event Action<CardView> MouseExited;
        public event Action<CardView> CardClicked;

        /// <summary>
        /// Read from ViewParameters on each use, so a size change takes effect at the next Update
        /// or animation.
        /// </summary>
        private float CardWidth => ViewParameters.CardSize.x;
        private float CardHeight => ViewParameters.CardSize.y;

        public HandControl(
            IViewParameters viewParameters,
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            CardTooltipControl cardTooltipControl) : base("Hand", "hand-control")
        {
            ViewParameters = viewParameters;
            MouseHandlerService = mouseHandlerService;
            ImageCache = imageCache;
            CardTooltipControl = cardTooltipControl;

            CardsPanel = Root.Q<VisualElement>("cards-panel");
        }

        /// <summary>
        /// Grows the slot lists on demand, resets each shown slot's offsets, opacity and width that
        /// animations changed, then hides the slots past the end. For example, with five slots and
        /// three cards, slots 0 to 2 show the cards and slots 3 and 4 are hidden.
        /// </summary>
        public void Update(IReadOnlyList<CardView> cards)
        {
            Cards = cards;

            for (var i = 0; i < cards.Count; i++)
            {
                // A new slot: its card control's events are forwarded unchanged, and its container
                // goes to the end of the panel, so list order matches panel order.
                if (i >= CardContainers.Count)
                {
                    var cardControl = new CardControl(MouseHandlerService, ImageCache, ViewParameters, CardTooltipControl, null, true);
                    CardControls.Add(cardControl);
                    cardControl.MouseEntered += c => MouseEntered?.Invoke(c);
                    cardControl.MouseExited += c => MouseExited?.Invoke(c);
                    cardControl.Clicked += c => CardClicked?.Invoke(c);

                    var cardContainer = new VisualElement();
                    CardContainers.Add(cardContainer);
                    cardContainer.style.flexShrink = 1;
                    cardContainer.Add(cardControl.Root);

                    CardsPanel.Add(cardContainer);
                }
                else
                {
                    // A reused slot may have been hidden by an earlier Update with fewer cards.
                    CardContainers[i].style.display = DisplayStyle.Flex;
                }

                // Clears the offset and fade that play, discard or add animations leave behind.
                CardControls[i].Root.style.left = new StyleLength(new Length(0, LengthUnit.Pixel));
                CardControls[i].Root.style.top = new StyleLength(new Length(0, LengthUnit.Pixel));
                CardControls[i].Root.style.opacity = 1;
                // Restores the full width that play and discard animate down to zero.
                CardContainers[i].style.width = CardWidth;

                CardControls[i].Update(cards[i]);

                // The last card keeps its full width; the others shrink their slots to make room
                CardContainers[i].style.flexShrink = (i == cards.Count - 1) ? 0 : 1;
            }

            // Spare slots stay in both lists for reuse by a later, longer Update.
            for (var i = cards.Count; i < CardContainers.Count; i++)
            {
                CardContainers[i].style.display = DisplayStyle.None;
            }
        }

        public void UpdateCardHighlight(int cardID, Color color)
        {
            // An unknown card ID is ignored here and in the other by-ID highlight methods.
            var index = IndexOf(cardID);
            if (index >= 0)
            {
                CardControls[index].UpdateCardHighlight(color);
            }
        }

        public void ClearHandHighlights()
        {
            // Loops over all slots, hidden ones included, setting black as the cleared highlight.
            for (var i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].UpdateCardHighlight(Color.black);
            }
        }

        public void UpdateCardImageOverlayHighlight(int cardID, Color color)
        {
            var index = IndexOf(cardID);
            if (index >= 0)
            {
                CardControls[index].UpdateImageOverlayHighlight(color);
            }
        }

        public void ClearHandImageOverlayHighlights()
        {
            for (var i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].ClearImageOverlayHighlight();
            }
        }

        public void HighlightDependencyLink(int cardID, Color color)
        {
            var index = IndexOf(cardID);
            if (index >= 0)
            {
                CardControls[index].UpdateDependecyBorderColor(color);
            }
        }

        public void ClearDependencyLinkHighlights()
        {
            for (var i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].ResetDependencyBorderColor();
            }
        }

        /// <summary>
        /// The logical raster position of a card in the hand, or zero when it is not there.
        /// </summary>
        public Vector2 GetCardPositionRaster(int cardID)
        {
            var index = IndexOf(cardID);
            // A card whose root sits at the origin also yields zero, so zero alone doesn't prove
            // the card is absent.
            return index >= 0 ? CardControls[index].Root.worldBound.position : Vector2.zero;
        }

        /// <summary>
        /// The card rises out of the hand and fades, then the other cards close the gap. A card played to the
        /// active conditions leaves at once, as the conditions animate it from its place.
        /// </summary>
        public async Task AnimateCardPlayed(int cardID, bool toActiveConditions = false)
        {
            var index = IndexOf(cardID);
            // An unknown card ID returns at once without animating.
            if (index < 0)
            {
                return;
            }

            // Joined tweens run together; the appended width collapse starts only after they
            // finish.
            var sequence = DOTween.Sequence();

            if (toActiveConditions)
            {
                // Hidden at once, with no rise or fade joined, so the collapse starts straight
                // away.
                CardControls[index].Root.style.opacity = 0;
            }
            else
            {
                // The card rises by one card height (top goes from 0 to −CardHeight) while fading
                // from 1 to 0, both over the play duration.
                sequence.Join(DOVirtual
                    .Float(0f, -CardHeight, ViewParameters.Animation_CardBeingPlayed_Duration,
                        value => CardControls[index].Root.style.top = new StyleLength(new Length(value, LengthUnit.Pixel)))
                    .SetEase(Ease.InSine));
                sequence.Join(DOVirtual
                    .Float(1f, 0f, ViewParameters.Animation_CardBeingPlayed_Duration,
                        value => CardControls[index].Root.style.opacity = value)
                    .SetEase(Ease.InSine));
            }

            // The slot's width then shrinks from CardWidth to 0 so the neighbours close the gap.
            // The card stays in Cards until the next Update.
            sequence.Append(DOVirtual
                .Float(CardWidth, 0f, ViewParameters.Animation_OtherCardsMergingWhenCardIsPlayed_Duration,
                    value => CardContainers[index].style.width = value)
                .SetEase(Ease.InOutSine));

            await sequence.WaitForCompletionAsync();
        }

        /// <summary>
        /// The card sinks out of the hand and fades, then the other cards close the gap.
        /// </summary>
        public async Task AnimateCardDiscarded(int cardID)
        {
            var index = IndexOf(cardID);
            if (index < 0)
            {
                return;
            }

            var sequence = DOTween.Sequence();

            // The card sinks by one card height (top goes from 0 to +CardHeight), the reverse of a
            // play, while fading out.
            sequence.Join(DOVirtual
                .Float(0f, CardHeight, ViewParameters.Animation_CardBeingDiscarded_Duration,
                    value => CardControls[index].Root.style.top = new StyleLength(new Length(value, LengthUnit.Pixel)))
                .SetEase(Ease.InQuad));
            sequence.Join(DOVirtual
                .Float(1f, 0f, ViewParameters.Animation_CardBeingDiscarded_Duration,
                    value => CardControls[index].Root.style.opacity = value)
                .SetEase(Ease.OutSine));

            // As in a play, the slot collapses only after the sink and fade, and the next Update
            // restores its width.
            sequence.Append(DOVirtual
                .Float(CardWidth, 0f, ViewParameters.Animation_OtherCardsMergingWhenCardIsDiscarded_Duration,
                    value => CardContainers[index].style.width = value)
                .SetEase(Ease.InOutSine));

            await sequence.WaitForCompletionAsync();
        }

        /// <summary>
        /// A slot opens at the end of the hand and the card flies into it from the given logical raster position.
        /// </summary>
        public async Task AnimateCardAdded(CardView newCard, Vector2 externalPosition)
        {
            // Copies Cards so the list passed to the last Update is not changed, then runs Update
            // with the new card last so its slot exists.
            var updatedCards = new List<CardView>(Cards);
            updatedCards.Add(newCard);

            Update(updatedCards);

            // The new card always takes the last slot, since it was appended.
            var index = updatedCards.Count - 1;

            // Invisible and without width first, so the slot can open before the card shows
            CardControls[index].Root.style.opacity = 0;
            CardContainers[index].style.width = 0;

            // Yields once before worldBound is read, so the position reflects the layout with the
            // zero-width slot.
            await Task.Yield();

            var tweens = DOTween.Sequence();

            // The slot opens from 0 to CardWidth while the card flies in; both tweens are joined
            // and run together.
            tweens.Join(DOVirtual
                .Float(0f, CardWidth, ViewParameters.Animation_OtherCardsMergingWhenCardIsAddedToHand_Duration, value =>
                    CardContainers[index].style.width = value)
                .SetEase(Ease.OutSine));

            // The start offset goes from the slot to the external point. For example, an external
            // point of (100, 50) and a slot at (400, 600) start the card at left −300 and top
            // −550, and it tweens to (0, 0).
            var startPosition = externalPosition - CardControls[index].Root.worldBound.position;
            tweens.Join(DOVirtual
                .Vector2(startPosition, Vector2.zero, ViewParameters.Animation_CardBeingAddedToHand_Duration,
                    value =>
                    {
                        CardControls[index].Root.style.left = new StyleLength(new Length(value.x, LengthUnit.Pixel));
                        CardControls[index].Root.style.top = new StyleLength(new Length(value.y, LengthUnit.Pixel));
                    })
                .SetEase(Ease.OutSine));

            // Yields again so the card becomes visible only after the tweens have begun moving it.
            await Task.Yield();

            CardControls[index].Root.style.opacity = 1;
            await tweens.WaitForCompletionAsync();
        }

        /// <summary>
        /// Linear search for the first slot in Cards with this card ID, or −1 if none; with
        /// duplicate IDs only the first slot is found.
        /// </summary>
        private int IndexOf(int cardID)
        {
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
