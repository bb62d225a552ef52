/*
 * A single story element tile that shows a portrait and a name. It carries either a card tooltip
 * or a text tooltip, depending on whether the element has a card view. Mouse handlers are attached
 * only when a mouse handler service is supplied. They re-raise enter and leave with the element
 * view stored by the latest Update.
 */
using System;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class StoryElementControl : UIControl
{
    public event Action<VisibleStoryElementView> MouseEntered;
    public event Action<VisibleStoryElementView> MouseExited;
    public readonly VisualElement ImageContainer;

    private readonly IImageCache ImageCache;
    private readonly Label TextLabel;
    private readonly TextTooltip TextTooltip;
    private readonly CardTooltip CardTooltip;

    /// <summary>
    /// This stays null until the first Update, so mouse events raised before then pass null.
    /// </summary>
    private VisibleStoryElementView VisibleStoryElementView;

    public StoryElementControl(IImageCache imageCache, IMouseHandlerService mouseHandlerService, TextTooltipControl textTooltipControl, CardTooltipControl cardTooltipControl) : base("StoryElement", "story-element-control")
    {
        ImageCache = imageCache;

        ImageContainer = Root.Q<VisualElement>("image-container");
        TextLabel = Root.Q<Label>("text-label");
        TextTooltip = textTooltipControl.AddTooltipTo(Root);
        CardTooltip = cardTooltipControl.AddTooltipTo(Root);

        // A null service leaves the tile without mouse enter or leave events.
        if (mouseHandlerService != null)
        {
            IVisualElementMouseHandler mouseHandler = mouseHandlerService.AddMouseHandler(Root);
            // The field is read when the event fires, so it always reflects the most recent
            // Update.
            mouseHandler.OnMouseEnter += (v) => MouseEntered?.Invoke(VisibleStoryElementView);
            mouseHandler.OnMouseLeave += (v) => MouseExited?.Invoke(VisibleStoryElementView);
        }
    }

    public void Update(VisibleStoryElementView storyElementView)
    {
        VisibleStoryElementView = storyElementView;
        ImageContainer.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(storyElementView.PortraitFilePath));
        TextLabel.text = storyElementView.Name;

        // Only one tooltip is active at a time. A card clears the text tooltip with an empty
        // string, and the text case clears the card with null.
        if (storyElementView.CardView != null)
        {
            TextTooltip.SetText(String.Empty);
            CardTooltip.SetCard(storyElementView.CardView);
        }
        else
        {
            TextTooltip.SetText(storyElementView.Name, storyElementView.Tooltip);
            CardTooltip.SetCard(null);
        }
    }
}
