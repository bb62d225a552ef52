/*
 * Window offering two cards side by side, each slot holding a card control and a set of related
 * story elements. The constructor builds both slots and places them into the template's card-0 and
 * card-1 containers. It forwards the child controls' events outward, turning card events into slot
 * indices 0 or 1 and passing story element events through unchanged. Update fills the slots from
 * view data and hides any slot with no card. UpdateCardHighlight recolours one card by index, and
 * the window starts hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class SimpleContinuationWindowControl : WindowControl, ISimpleContinuationWindowControl
    {
        public event Action<int> CardClickedByIndex;

        public event Action<int> CardMouseEnterByIndex;

        public event Action<int> CardMouseExitByIndex;

        public event Action<VisibleStoryElementView> StoryElementMouseEntered;

        public event Action<VisibleStoryElementView> StoryElementMouseExited;

        public SimpleContinuationWindowControl(
            IViewParameters viewParameters,
            IAudioService audioService,
            IAudioHelper audioHelper,
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            UIMouseService uiMouseService,
            CardTooltipControl cardTooltipControl,
            TextTooltipControl textTooltipControl,
            [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
            : base(audioHelper, mouseHandlerService, uiMouseService, "SimpleContinuationWindow", "simple-continuation-window-control", "window-panel", "minimize-button", uiDocument)
        {
            ViewParameters = viewParameters;
            AudioService = audioService;
            CardsContainer = Root.Q<VisualElement>("cards-container");

            // Both story element sets get identical handlers and a fixed, centred 286 by 148 size,
            // so the two slots line up.
            var storyElementSetControls = new[]
            {
                new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl),
                new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl)
            };

            storyElementSetControls[0].MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
            storyElementSetControls[0].MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
            storyElementSetControls[0].Root.style.justifyContent = Justify.Center;
            storyElementSetControls[0].Root.style.width = 286f;
            storyElementSetControls[0].Root.style.height = 148f;

            storyElementSetControls[1].MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
            storyElementSetControls[1].MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
            storyElementSetControls[1].Root.style.justifyContent = Justify.Center;
            storyElementSetControls[1].Root.style.width = 286f;
            storyElementSetControls[1].Root.style.height = 148f;

            var cardContainers = new List<VisualElement>();
            var cardControls = new List<CardControl>()
            {
                new CardControl(mouseHandlerService, imageCache, viewParameters, cardTooltipControl, null, true),
                new CardControl(mouseHandlerService, imageCache, viewParameters, cardTooltipControl, null, true)
            };

            // Each lambda captures a literal index rather than a loop variable. Slot 0 therefore
            // always reports 0 and slot 1 always reports 1, whatever card the control currently
            // shows.
            cardControls[0].Clicked += _ => CardClickedByIndex?.Invoke(0);
            cardControls[0].MouseEntered += _ => CardMouseEnterByIndex?.Invoke(0);
            cardControls[0].MouseExited += _ => CardMouseExitByIndex?.Invoke(0);

            var card0Container = Root.Q<VisualElement>("card-0-container");
            cardContainers.Add(card0Container);
            // The card is added first, so the story element set follows it inside the slot
            // container.
            card0Container.Add(cardControls[0].Root);
            card0Container.Add(storyElementSetControls[0].Root);

            cardControls[1].Clicked += _ => CardClickedByIndex?.Invoke(1);
            cardControls[1].MouseEntered += _ => CardMouseEnterByIndex?.Invoke(1);
            cardControls[1].MouseExited += _ => CardMouseExitByIndex?.Invoke(1);

            var card1Container = Root.Q<VisualElement>("card-1-container");
            cardContainers.Add(card1Container);
            card1Container.Add(cardControls[1].Root);
            card1Container.Add(storyElementSetControls[1].Root);

            // Freezing these into immutable arrays keeps the slot count and order fixed at two
            // after construction; Update and UpdateCardHighlight index them by slot.
            CardContainers = cardContainers.ToImmutableArray();
            CardControls = cardControls.ToImmutableArray();
            StoryElementSetControls = storyElementSetControls.ToImmutableArray();

            Hide();
        }

        public void Update(IReadOnlyList<CardView> cards, IReadOnlyList<IReadOnlyList<VisibleStoryElementView>> relatedStoryElements, string title, bool showStoryElements)
        {
            WindowTitleLabel.text = title;

            // Loops over the two slots, not over the cards. With one card, slot 0 is shown and
            // slot 1 hidden, and any cards beyond the second are ignored. relatedStoryElements is
            // read at the same index, so it needs an entry for every shown card.
            for (var i = 0; i < CardContainers.Length; i++)
            {
                if (i < cards.Count)
                {
                    CardContainers[i].style.display = DisplayStyle.Flex;
                    CardControls[i].Update(cards[i]);
                    StoryElementSetControls[i].Update(relatedStoryElements[i]);
                    // The flag hides only the story elements; the card in the slot stays visible.
                    StoryElementSetControls[i].Root.style.display = showStoryElements ? DisplayStyle.Flex : DisplayStyle.None;
                }
                else
                {
                    // A hidden slot keeps its previous card and story data until the next Update
                    // that shows it overwrites them.
                    CardContainers[i].style.display = DisplayStyle.None;
                }
            }
        }

        public void UpdateCardHighlight(int idx, Color color)
        {
            // idx must be 0 or 1; other values throw from the array indexer.
            CardControls[idx].UpdateCardHighlight(color);
        }

        public Task AnimateCardPicked(int idx)
        {
            return Task.CompletedTask;
        }

        private readonly IViewParameters ViewParameters;
        private readonly IAudioService AudioService;

        private readonly VisualElement CardsContainer;
        private readonly ImmutableArray<VisualElement> CardContainers;
        private readonly ImmutableArray<CardControl> CardControls;
        private readonly ImmutableArray<StoryElementSetControl> StoryElementSetControls;

        private readonly List<Vector3> CardWorldBoundPositionsOnHide = new List<Vector3>();
    }
}
