/*
 * A closable window that lists cards in small format. Each Update clears the container and builds
 * a fresh CardControl per card, with no pooling and no event wiring, so the cards are
 * display-only. The close button only hides the window.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

class DemoCardsWindowControl : WindowControl
{
    private readonly IAudioHelper AudioHelper;
    private readonly IMouseHandlerService MouseHandlerService;
    private readonly IImageCache ImageCache;
    private readonly IViewParameters ViewParameters;
    private readonly CardTooltipControl CardTooltipControl;
    
    private readonly VisualElement CardsContainer;
    
    public DemoCardsWindowControl(
        IAudioHelper audioHelper,
        IMouseHandlerService mouseHandlerService,
        IImageCache imageCache,
        IViewParameters viewParameters,
        UIMouseService uiMouseService,
        CardTooltipControl cardTooltipControl)
    : base(audioHelper, mouseHandlerService, uiMouseService, "DemoCardsWindow", "demo-cards-window-control", "window-panel")
    {
        AudioHelper = audioHelper;
        MouseHandlerService = mouseHandlerService;
        ImageCache = imageCache;
        ViewParameters = viewParameters;
        CardTooltipControl = cardTooltipControl;

        CardsContainer = Root.Q<VisualElement>("cards-container");

        var closeButton = Root.Q<Button>("close-button");
        audioHelper.AddClickSound(closeButton);
        closeButton.clicked += () => { Hide(); };
        
        Hide();
    }

    public void Update(IReadOnlyList<CardView> cards)
    {
        // Old card controls are dropped with their elements. An empty list leaves the window
        // empty.
        CardsContainer.Clear();

        foreach (var card in cards)
        {
            var control = new CardControl(MouseHandlerService, ImageCache, ViewParameters, CardTooltipControl, showInSmallFormat: true);
            control.Update(card, false);

            CardsContainer.Add(control.Root);
        }
    }
}
