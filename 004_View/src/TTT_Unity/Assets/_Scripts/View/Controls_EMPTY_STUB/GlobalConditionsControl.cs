/*
 * Displays the active global condition cards in a pool of card controls and animates cards being
 * added, removed, exerted and unexerted. Update sits at the center: it records the card list,
 * hides the panel when the list is empty, and grows or reuses one container plus one CardControl
 * per position, so Cards[i] matches CardControls[i] and CardContainers[i]. The lookup methods
 * search Cards by CardID and act on the control at the same index, so they rely on Update having
 * run. The add animations call Update with the new card appended and then animate the last slot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class GlobalConditionsControl : UIControl
    {
        private readonly IViewParameters ViewParameters;
        private readonly IMouseHandlerService MouseHandlerService;
        private readonly IImageCache ImageCache;
        private readonly VisualElement CardsPanel;

        /// <summary>
        /// Pooled slots that Update grows but never shrinks; CardContainers[i] holds
        /// CardControls[i].Root, and slots past the current card count are hidden rather than
        /// removed.
        /// </summary>
        private readonly List<VisualElement> CardContainers = new List<VisualElement>();
        private readonly List<CardControl> CardControls = new List<CardControl>();
        private readonly CardTooltipControl CardTooltipControl;
        /// <summary>
        /// The list from the last Update; a card's index here is the index of its control and
        /// container.
        /// </summary>
        private IReadOnlyList<CardView> Cards;

        public event Action<CardView> MouseEntered;
        public event Action<CardView> MouseExited;
        public event Action<CardView> CardClicked;

        public GlobalConditionsControl(
            IViewParameters viewParameters,
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            CardTooltipControl cardTooltipControl,
            TextTooltipControl textTooltipControl) : base("GlobalConditions", "global-conditions-control")
        {
            ViewParameters = viewParameters;
            MouseHandlerService = mouseHandlerService;
            ImageCache = imageCache;
            CardTooltipControl = cardTooltipControl;

            CardsPanel = Root.Q<VisualElement>("cards-panel");

            var titleLabel = Root.Q<Label>("title-label");
            var tooltip = textTooltipControl.AddTooltipTo(titleLabel);
            tooltip.SetText("Active Global Conditions",
                "These cards affect the overall game state. They are not tied to a specific location, unit, or character.");
        }

        public void Update(IReadOnlyList<CardView> cards)
        {
            Cards = cards;

            // An empty list hides the panel, but the loops below still run, so every pooled
            // container ends up hidden.
            if (cards.Count == 0)
            {
                Hide();
            }
            else
            {
                Show();
            }

            for (var i = 0; i < cards.Count; i++)
            {
                // Creates a slot only when the pool is short: with three pooled slots and four
                // cards, indices 0 to 2 are reused and index 3 is created; with two cards, index 2
                // is hidden by the final loop.
                if (i >= CardContainers.Count)
                {
                    // Each control's events are wired once, at creation, and pass on whichever
                    // card the control reports.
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
                    CardContainers[i].style.display = DisplayStyle.Flex;
                }

                // Resets position, opacity and height in case an earlier animation left the slot
                // offset, faded or collapsed.
                CardControls[i].Root.style.left = new StyleLength(new Length(0, LengthUnit.Pixel));
                CardControls[i].Root.style.top = new StyleLength(new Length(0, LengthUnit.Pixel));
                CardControls[i].Root.style.opacity = 1;
                CardContainers[i].style.height = 280;

                CardControls[i].Update(cards[i], true);

                // The last card in the list must not shrink; all other cards should be allowed to shrink their
                // container to accommodate the new card
                CardContainers[i].style.flexShrink = (i == cards.Count - 1) ? 0 : 1;
            }

            for (var i = cards.Count; i < CardContainers.Count; i++)
            {
                CardContainers[i].style.display = DisplayStyle.None;
            }
        }

        public void UpdateCardHighlight(int cardID, Color color)
        {
            // Stops at the first matching card ID; an ID not in Cards changes nothing.
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    CardControls[i].UpdateCardHighlight(color);
                    return;
                }
            }
        }

        public void ClearHighlights()
        {
            // Loops over every pooled control, hidden ones included, resetting each border to
            // black.
            for (var i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].UpdateCardHighlight(Color.black);
            }
        }

        /// <summary>
        /// Same lookup as UpdateCardHighlight, but tints the control's image overlay instead of its
        /// border.
        /// </summary>
        public void UpdateCardImageOverlayHighlight(int cardID, Color color)
        {
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    CardControls[i].UpdateImageOverlayHighlight(color);
                    return;
                }
            }
        }

        public void ClearImageOverlayHighlights()
        {
            for (int i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].ClearImageOverlayHighlight();
            }
        }

        internal void HighlightDependencyLink(int cardID, Color color)
        {
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    CardControls[i].UpdateDependecyBorderColor(color);
                    return;
                }
            }
        }

        internal void ClearDependencyLinkHighlights()
        {
            for (int i = 0; i < CardControls.Count; i++)
            {
                CardControls[i].ResetDependencyBorderColor();
            }
        }

        /// <summary>
        /// Returns the world-space position of the matching card's root rectangle, or Vector2.zero
        /// when no card has the ID.
        /// </summary>
        public Vector2 GetCardPositionLogicalRaster(int cardID)
        {
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    return CardControls[i].Root.worldBound.position;
                }
            }

            return Vector2.zero;
        }

        /// <remarks>Can't animate threat cards with this method because we can't assume any visible case for these and set them to the appropriate height accordingly.</remarks>
        public async Task AnimateCardAddedPlayer(CardView newCard, Vector2 externalPosition)
        {
            // Builds a new list because Cards is read-only. Update then creates or reveals the
            // slot for the new last card at full height, and the steps below collapse that slot
            // and regrow it.
            var updatedCards = new List<CardView>(Cards);
            updatedCards.Add(newCard);

            Update(updatedCards);

            var index = updatedCards.Count - 1;

            // This order of operations is important for DoTween. If opacity was set to 1 first,
            // then it will ignore the current height and instead use the height it had when data
            // was first loaded into the control. So:
            // 1. Set the card to have opacity 0, making it invisible and able to be shown without
            // distracting from the other animations
            // 2. Set the card height to 0, curently it's too tall, so it needs to shrink from 280 to 0
            // 3. Fade in the card and grow it, both at the same time.
            CardControls[index].Root.style.opacity = 0;
            CardContainers[index].style.height = 0;

            // Yields once so the zero height and opacity are applied before the tweens start and
            // worldBound is read.
            await Task.Yield();

            var tweens = DOTween.Sequence();

            tweens.Join(DOVirtual
                .Float(0f, 280f, ViewParameters.Animation_OtherCardsMergingWhenCardIsAddedToConditions_Duration, value =>
                    CardContainers[index].style.height = value)
                .SetEase(Ease.OutSine));

            // Offset that places the card at externalPosition in local left/top terms. With
            // externalPosition (100, 50) and the card at world (400, 300), the card starts at left
            // -300 and top -250, then eases to (0, 0).
            var startPosition = externalPosition - CardControls[index].Root.worldBound.position;
            var endPosition = Vector2.zero;
            // Joined tweens run together; the height growth and the slide take separate duration
            // parameters.
            tweens.Join(DOVirtual
                .Vector2(startPosition, endPosition, ViewParameters.Animation_CardBeingAddedToConditions_Duration,
                    value =>
                    {
                        CardControls[index].Root.style.left = new StyleLength(new Length(value.x, LengthUnit.Pixel));
                        CardControls[index].Root.style.top = new StyleLength(new Length(value.y, LengthUnit.Pixel));
                    })
                .SetEase(Ease.OutSine));

            await Task.Yield();

            // Opacity is set to 1 only after another yield, with the tweens already running; the
            // method then waits for both tweens to finish.
            CardControls[index].Root.style.opacity = 1;
            await tweens.WaitForCompletionAsync();
        }

        /// <remarks>Can only animate threat cards with this method as of right now. If you need to animate card additions in general, this method needs some refactoring.</remarks>
        public async Task AnimateCardAddedThreat(CardView newCard)
        {
            var updatedCards = new List<CardView>(Cards);
            updatedCards.Add(newCard);

            Update(updatedCards);

            var index = updatedCards.Count - 1;

            // The card is made invisible first, then its container grows from 0 to 280,
            // and finally the card slides in and fades in at the same time.
            CardControls[index].Root.style.opacity = 0;

            // Awaited on its own, so the container finishes growing before the slide and fade
            // begin.
            await DOVirtual
                .Float(0f, 280f, ViewParameters.Animation_OtherCardsMergingWhenThreatCardIsAddedToConditions_Duration,
                    value => CardContainers[index].style.height = value)
                .SetEase(Ease.InOutSine)
                .WaitForCompletionAsync();

            var tweens = DOTween.Sequence();

            // Slides the card from 200 pixels left of its slot into place while it fades in over
            // the same duration.
            tweens.Join(DOVirtual
                .Float(-200f, 0f, ViewParameters.Animation_ThreatCardBeingAddedToConditions_Duration, value => CardControls[index].Root.style.left = new StyleLength(new Length(value, LengthUnit.Pixel)))
                .SetEase(Ease.OutSine));
            tweens.Join(DOVirtual
                .Float(0f, 1f, ViewParameters.Animation_ThreatCardBeingAddedToConditions_Duration, value => CardControls[index].Root.style.opacity = value)
                .SetEase(Ease.OutSine));

            await tweens.WaitForCompletionAsync();
        }

        public async Task AnimateCardRemoved(int cardID)
        {
            // Stays -1 when no card has the ID, and in that case nothing is animated.
            var index = -1;
            for (var i = 0; i < Cards.Count; i++)
            {
                Debug.Log(
                    $"Checking card at idx {i} (ID = {Cards[i].CardID}), searching for {cardID}");
                if (Cards[i].CardID == cardID)
                {
                    index = i;
                    break;
                }
            }

            Debug.Log($"Removing card at idx {index}");

            if (index >= 0)
            {
                var sequence = DOTween.Sequence();

                // Left is set to 0 first because the DOTween.To getter reads the current left
                // value as the tween's start.
                CardControls[index].Root.style.left = new StyleLength(new Length(0, LengthUnit.Pixel));
                sequence.Join(DOTween.To(() => CardControls[index].Root.style.left.value.value, y =>
                    {
                        CardControls[index].Root.style.left = new StyleLength(new Length(y, LengthUnit.Pixel));
                    }, -200, ViewParameters.Animation_GlobalConditionBeingRemoved_Duration)
                    .SetEase(Ease.InQuad));
                sequence.Join(DOVirtual
                    .Float(1f, 0f, ViewParameters.Animation_GlobalConditionBeingRemoved_Duration,
                        value =>
                        {
                            CardControls[index].Root.style.opacity = value;
                        })
                    .SetEase(Ease.OutSine));

                // Append runs after the joined slide and fade have finished, collapsing the
                // container from 280 to 0 so the neighbouring cards close the gap.
                sequence.Append(DOVirtual
                    .Float(280f, 0f,
                        ViewParameters.Animation_OtherCardsMergingWhenGlobalConditionIsRemoved_Duration,
                        value => CardContainers[index].style.height = value)
                    .SetEase(Ease.InOutSine));

                // Cards and the pooled slot are left as they are; the next Update restores height,
                // position and opacity for every slot it uses.
                await sequence.WaitForCompletionAsync();
            }
        }

        public async Task AnimateCardBeingExertedAsync(int cardID)
        {
            // Same first-match lookup as the removal; with an unknown ID the animation is skipped
            // and the task completes at once.
            var index = -1;
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                await CardControls[index].AnimateBeingExertedAsync();
            }
        }

        public async Task AnimateCardBeingUnExertedAsync(int cardID)
        {
            // Mirrors the exert method but delegates to the control's unexert animation.
            var index = -1;
            for (var i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardID == cardID)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                await CardControls[index].AnimateBeingUnexertedAsync();
            }
        }
    }
}
