/*
 * Shows a combat damage indicator that swaps its background image and layout direction between the
 * player side and the threat side, then writes how much damage was dealt and how much of it has
 * been assigned.
 */
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class AllocatedDamageIndicatorControl : UIControl
{
    private readonly IImageCache ImageCache;

    private readonly VisualElement TextContainer;
    private readonly Label TextLabel;
    
    public AllocatedDamageIndicatorControl(IImageCache imageCache) : base("AllocatedDamageIndicator", "allocated-damage-indicator-control")
    {
        ImageCache = imageCache;
        TextContainer = Root.Q<VisualElement>("text-container");
        TextLabel = Root.Q<Label>("text-label");
    }

    /// <summary>
    /// The player flag picks the texture, the row direction and which pair of view counters fills
    /// the label. The checkmark is appended only when the assigned count equals the maximum, so 3/3
    /// gets it and 2/3 does not.
    /// </summary>
    public void Update(CombatDamageView view, bool isPlayerDamage)
    {
        if (isPlayerDamage)
        {
            Root.style.backgroundImage =
                new StyleBackground(ImageCache.GetTexture("resource:UI/damage_indicator_player"));
            Root.style.flexDirection = FlexDirection.RowReverse;
        }
        else
        {
            Root.style.backgroundImage =
                new StyleBackground(ImageCache.GetTexture("resource:UI/damage_indicator_threat"));
            Root.style.flexDirection = FlexDirection.Row;
        }

        TextLabel.text = isPlayerDamage ?
            $"<b>{view.DamageDealtByPlayer}</b> Damage to Enemy Units\n\nAssigned:\n<b>{view.DamageAssignedToEnemies}/{view.MaxDamageThatCanBeAssignedToEnemies}</b>{(view.DamageAssignedToEnemies == view.MaxDamageThatCanBeAssignedToEnemies ? " ✔" : "")}" : 
            $"<b>{view.DamageDealtByEnemy}</b> Damage to Friendly Units\n\nAssigned:\n<b>{view.DamageAssignedToPlayer}/{view.MaxDamageThatCanBeAssignedToPlayer}</b>{(view.DamageAssignedToPlayer == view.MaxDamageThatCanBeAssignedToPlayer ? " ✔" : "")}";
    }
    
}
