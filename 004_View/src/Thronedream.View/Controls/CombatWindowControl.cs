/*
 * Shows a combat damage window made of two card-and-damage sets (enemy and player), two
 * allocated-damage indicators and a column of card effects. The constructor routes the children's
 * click and hover events into this control's own events, so listeners subscribe only here. Update
 * takes a CombatDamageView, hands its parts to each child and rebuilds the effects column from
 * pooled effect controls. The highlight methods pass the same card ID and colour to both sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

public class CombatWindowControl : WindowControl
{
    private readonly IImageCache ImageCache;
    private readonly IMouseHandlerService MouseHandlerService;
    
    public event Action<CardView, int>? DamageModificationClicked;
    
    private readonly AllocatedDamageIndicatorControl PlayerDamageIndicator;
    private readonly AllocatedDamageIndicatorControl EnemyDamageIndicator;
    
    private readonly TextTooltipControl TextTooltipControl;
    private readonly CardTooltipControl CardTooltipControl;
    private readonly CardAndDamageSetControl PlayerDamageControl;
    private readonly CardAndDamageSetControl EnemyDamageControl;

    public event Action? ConfirmButtonClicked;
    
    public event Action<CardView>? MouseEntered;
    public event Action<CardView>? MouseExited;
    
    public event Action<CardView>? CardEffectMouseEntered;
    public event Action<CardView>? CardEffectMouseExited;

    private readonly Button ConfirmButton;
    private readonly VisualElement RevisedEffectsColumn;
    private readonly VisualElement EffectsPanelGradient;
    private readonly VisualElement EffectsSpacer;
    
    /// <summary>
    /// Pool reused across Update calls. It grows to the largest effect count seen and never
    /// shrinks. Entries beyond the current count stay detached because the column is cleared first.
    /// </summary>
    private readonly List<EffectFromCardControl> EffectFromCardControls = new();
    
    public CombatWindowControl(
        IAudioHelper audioHelper,
        IMouseHandlerService mouseHandlerService,
        IImageCache imageCache,
        IViewParameters viewParameters,
        UIMouseService uiMouseService,
        TextTooltipControl textTooltipControl,
        CardTooltipControl cardTooltipControl,
        [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
        : base(audioHelper, mouseHandlerService, uiMouseService, "CombatWindow", "combat-window-control", "window-panel", "minimize-button", uiDocument)
    {
        ImageCache = imageCache;
        MouseHandlerService = mouseHandlerService;

        TextTooltipControl = textTooltipControl;
        CardTooltipControl = cardTooltipControl;
            
        RevisedEffectsColumn = Root.Q<VisualElement>("revised-effects-column");
        EffectsPanelGradient = RevisedEffectsColumn.Q<VisualElement>("panel-gradient");
        EffectsSpacer = Root.Q<VisualElement>("effects-spacer");

        ConfirmButton = Root.Q<Button>("confirm-button");
        ConfirmButton.clicked += () => { ConfirmButtonClicked?.Invoke(); };
        
        audioHelper.AddClickSound(ConfirmButton);
        
        // The final argument is true here and false for the enemy set below. It is the only
        // difference in how the two sets are built.
        PlayerDamageControl = new(audioHelper, mouseHandlerService, imageCache, viewParameters, cardTooltipControl, true);
        var playerDamageControlContainer = Root.Q<VisualElement>("player-damage-control-container");
        playerDamageControlContainer.Add(PlayerDamageControl.Root);
        // Child events are re-raised through this window's events. Subscribers hear both sides
        // through one event and tell them apart only by the CardView.
        PlayerDamageControl.DamageModificationClicked += (c, d) => { DamageModificationClicked?.Invoke(c, d); };
        PlayerDamageControl.MouseEntered += c => { MouseEntered?.Invoke(c); };
        PlayerDamageControl.MouseExited += c => { MouseExited?.Invoke(c); };

        EnemyDamageControl = new(audioHelper, mouseHandlerService, imageCache, viewParameters, cardTooltipControl, false);
        var enemyDamageControlContainer = Root.Q<VisualElement>("enemy-damage-control-container");
        enemyDamageControlContainer.Add(EnemyDamageControl.Root);
        EnemyDamageControl.DamageModificationClicked += (c, d) => { DamageModificationClicked?.Invoke(c, d); };
        EnemyDamageControl.MouseEntered += c => { MouseEntered?.Invoke(c); };
        EnemyDamageControl.MouseExited += c => { MouseExited?.Invoke(c); };

        var allocatedDamageIndicatorsContainer = Root.Q<VisualElement>("allocated-damage-indicators-container");
        
        // These set the indicator the opposite way around, since
        // they're technically parents of each other but we want
        // to display the enemy damage on the player's indicator
        EnemyDamageIndicator = new(imageCache);
        allocatedDamageIndicatorsContainer.Add(EnemyDamageIndicator.Root);
        
        PlayerDamageIndicator = new(imageCache);
        allocatedDamageIndicatorsContainer.Add(PlayerDamageIndicator.Root);
        
        Hide();
    }
    
    public void Update(CombatDamageView? view)
    {
        // A null view hides the window without touching any child, so the children keep their last
        // contents until the next non-null view.
        if (view == null)
        {
            Hide();
            return;
        }

        if (view.CanModify)
        {
            WindowTitleLabel.text = "Combat - Damage Selection";
        }
        else
        {
            WindowTitleLabel.text = "Combat";
        }
        
        EnemyDamageControl.Update(view.Enemies);
        PlayerDamageControl.Update(view.Friendlies);
        
        EnemyDamageIndicator.Update(view, false);
        PlayerDamageIndicator.Update(view, true);
        
        // This runs before the empty-effects early return, so the confirm state is refreshed even
        // when the effects column ends up hidden.
        ConfirmButton.SetEnabled(view.CanConfirm);

        if (view.EffectsFromCards.Length == 0)
        {
            RevisedEffectsColumn.style.display = DisplayStyle.None;
            return;
        }
        
        RevisedEffectsColumn.style.display = DisplayStyle.Flex;
        // Clear detaches every child, including the gradient, the spacer and the pooled controls,
        // so the column is rebuilt in display order below.
        RevisedEffectsColumn.Clear();
        
        // The gradient was found once in the constructor. Re-adding it first keeps it at the top
        // after Clear removed it.
        RevisedEffectsColumn.Add(EffectsPanelGradient);

        var allEffects = view.EffectsFromCards
            .Where(e => !e.IsPlayerAdvantagingEffect)
            .ToList();
        // The null entry marks the spacer's place: non-advantaging effects come first, then the
        // spacer, then player-advantaging ones. The spacer is added even when one group is empty,
        // so with only advantaging effects it sits at the top.
        allEffects.Add(null);
        allEffects.AddRange(view.EffectsFromCards.Where(e => e.IsPlayerAdvantagingEffect));
        
        var effectsUsed = 0;
        
        for (var i = 0; i < allEffects.Count; i++)
        {
            var effect = allEffects[i];
            if (effect == null)
            {
                RevisedEffectsColumn.Add(EffectsSpacer);
                continue;
            }
            
            // A new control is made only when no unused one is left. Its hover events are wired
            // once here and stay wired.
            if (EffectFromCardControls.Count <= effectsUsed)
            {
                var newControl = new EffectFromCardControl(ImageCache, MouseHandlerService, TextTooltipControl, CardTooltipControl);
                EffectFromCardControls.Add(newControl);
            
                newControl.MouseEntered += c => { CardEffectMouseEntered?.Invoke(c); };
                newControl.MouseExited += c => { CardEffectMouseExited?.Invoke(c); };
            }
            
            RevisedEffectsColumn.Add(EffectFromCardControls[effectsUsed].Root);

            // && binds tighter than ||, so this holds only for the final real effect: it is either
            // last, or second-to-last before a trailing spacer. E.g. [A, B, null, C] gives C 0 and
            // A, B 1; [A, B, null] gives B 0. Exactly one effect keeps its size.
            if (i == allEffects.Count - 1 ||
                i == allEffects.Count - 2 && allEffects[i + 1] == null)
            {
                EffectFromCardControls[effectsUsed].Root.style.flexShrink = 0;
            }
            else
            {
                EffectFromCardControls[effectsUsed].Root.style.flexShrink = 1;
            }

            EffectFromCardControls[effectsUsed].Update(effect);
            effectsUsed++;
        }
    }

    public void UpdateCardImageOverlayHighlight(int cardID, Color color)
    {
        EnemyDamageControl.UpdateCardImageOverlayHighlight(cardID, color);
        PlayerDamageControl.UpdateCardImageOverlayHighlight(cardID, color);
    }

    public void ClearHandImageOverlayHighlights()
    {
        EnemyDamageControl.ClearHandImageOverlayHighlights();
        PlayerDamageControl.ClearHandImageOverlayHighlights();
    }

    public void HighlightDependencyLink(int cardID, Color color)
    {
        EnemyDamageControl.HighlightDependencyLink(cardID, color);
        PlayerDamageControl.HighlightDependencyLink(cardID, color);
    }

    public void ClearDependencyLinkHighlights()
    {
        EnemyDamageControl.ClearDependencyLinkHighlights();
        PlayerDamageControl.ClearDependencyLinkHighlights();
    }
}
