/*
 * A draft window with exactly three card slots, each scaled 1.5x and raising index-based click and
 * hover events. Update shows one slot per offered card and hides the rest. Hide records where the
 * cards were on screen, so GetCardLocation can still report a card's position after the window
 * closes. The index-based highlight methods forward to the matching CardControl.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

class DraftWindowControl : WindowControl, IDraftWindowControl
{
    /// <summary>
    /// Fixed at three controls built in the constructor. Every method taking an index throws for an
    /// index outside 0 to 2.
    /// </summary>
    private readonly ImmutableArray<CardControl> CardControls;

    public event Action<int>? CardClickedByIndex;
    public event Action<int>? CardMouseEnterByIndex;
    public event Action<int>? CardMouseExitByIndex;

    /// <summary>
    /// Snapshot taken by Hide, one entry per slot in slot order. The Vector2 positions are stored
    /// as Vector3 with z 0 and converted back on read.
    /// </summary>
    private readonly List<Vector3> CardWorldBoundPositionsOnHide = new();
    
    public DraftWindowControl(
        IAudioHelper audioHelper,
        IMouseHandlerService mouseHandlerService,
        IImageCache imageCache,
        IViewParameters viewParameters,
        UIMouseService uiMouseService,
        CardTooltipControl cardTooltipControl,
        [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
        : base(audioHelper, mouseHandlerService, uiMouseService, "DraftWindow", "draft-window-control", "window-panel", "minimize-button", uiDocument)
    {
        var controls = new List<CardControl>
        {
            new(mouseHandlerService, imageCache, viewParameters, cardTooltipControl),
            new(mouseHandlerService, imageCache, viewParameters, cardTooltipControl),
            new(mouseHandlerService, imageCache, viewParameters, cardTooltipControl)
        };
        
        // Each slot reports its fixed index instead of the card, so listeners map it back to the
        // current draft list.
        controls[0].Clicked += _ => { CardClickedByIndex?.Invoke(0); };
        controls[0].MouseEntered += _ => { CardMouseEnterByIndex?.Invoke(0); };
        controls[0].MouseExited += _ => { CardMouseExitByIndex?.Invoke(0); };
        // Scaling from the top-left corner keeps each card anchored in its container as it grows
        // to 1.5 times.
        controls[0].Root.style.transformOrigin = new TransformOrigin(0, 0);
        controls[0].Root.style.scale = new Vector2(1.5f, 1.5f);
        var card0Container = Root.Q<VisualElement>("card-0-container");
        card0Container.Add(controls[0].Root);

        controls[1].Clicked += _ => { CardClickedByIndex?.Invoke(1); };
        controls[1].MouseEntered += _ => { CardMouseEnterByIndex?.Invoke(1); };
        controls[1].MouseExited += _ => { CardMouseExitByIndex?.Invoke(1); };
        controls[1].Root.style.transformOrigin = new TransformOrigin(0, 0);
        controls[1].Root.style.scale = new Vector2(1.5f, 1.5f);
        var card1Container = Root.Q<VisualElement>("card-1-container");
        card1Container.Add(controls[1].Root);

        controls[2].Clicked += _ => { CardClickedByIndex?.Invoke(2); };
        controls[2].MouseEntered += _ => { CardMouseEnterByIndex?.Invoke(2); };
        controls[2].MouseExited += _ => { CardMouseExitByIndex?.Invoke(2); };
        controls[2].Root.style.transformOrigin = new TransformOrigin(0, 0);
        controls[2].Root.style.scale = new Vector2(1.5f, 1.5f);
        var card2Container = Root.Q<VisualElement>("card-2-container");
        card2Container.Add(controls[2].Root);
        
        CardControls = controls.ToImmutableArray();
        
        Hide();
    }

    public void Update(ImmutableArray<CardView> draftView)
    {
        for (var i = 0; i < CardControls.Length; i++)
        {
            // Cards past the third are ignored. With fewer than three, the trailing slots are
            // hidden rather than emptied.
            if (i < draftView.Length)
            {
                CardControls[i].Root.style.display = DisplayStyle.Flex;
                CardControls[i].Update(draftView[i]);
            }
            else
            {
                CardControls[i].Root.style.display = DisplayStyle.None;
            }
        }
    }

    public override void Hide()
    {
        // Only a visible window is snapshotted, so a repeated Hide keeps the positions from when
        // it was last shown.
        if (IsVisible)
        {
            CardWorldBoundPositionsOnHide.Clear();
            foreach (var cardControl in CardControls)
            {
                CardWorldBoundPositionsOnHide.Add(cardControl.Root.worldBound.position);
            }
        }

        base.Hide();
    }

    /// <summary>
    /// The logical raster position of the drafted card, also after the window was hidden.
    /// </summary>
    public Vector2 GetCardLocation(int idx)
    {
        // Falls back to the live worldBound when the window is visible, or when it was never
        // hidden while shown and the snapshot is empty.
        if (!IsVisible && idx < CardWorldBoundPositionsOnHide.Count)
        {
            return CardWorldBoundPositionsOnHide[idx];
        }

        return CardControls[idx].Root.worldBound.position;
    }

    public void UpdateCardHighlight(int idx, Color color) => CardControls[idx].UpdateCardHighlight(color);

    public void UpdateCardImageOverlayHighlight(int idx, Color color) => CardControls[idx].UpdateImageOverlayHighlight(color);

    public void ClearCardImageOverlayHighlight(int idx) => CardControls[idx].ClearImageOverlayHighlight();

    public void UpdateDependecyBorderColor(int idx, Color color) => CardControls[idx].UpdateDependecyBorderColor(color);

    public void ResetDependencyBorderColor(int idx) => CardControls[idx].ResetDependencyBorderColor();
}
