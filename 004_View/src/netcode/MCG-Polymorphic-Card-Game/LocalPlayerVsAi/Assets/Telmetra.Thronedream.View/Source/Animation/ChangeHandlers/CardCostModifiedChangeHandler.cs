/*
 * Turns a card's cost change into a stream of resource icons moving between the card in hand and
 * scattered points offset from it. A negative converted total sends icons from the scatter points
 * into the card and is animated as not-income. A zero or positive total sends them out from the
 * card to the scatter points. Either way one icon is built for each unit of the dominant resource
 * as a (resource, to, from) tuple, and the list goes to ResourceAnimation, whose task is
 * registered with the animation service and returned without being awaited here.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using UnityEngine;

internal class CardCostModifiedChangeHandler : ChangeHandler<CardCostModifiedViewStateChange>
{
    private readonly IViewParameters ViewParameters;
    private readonly IScalingService ScalingService;

    private readonly ResourceAnimation ResourceAnimation;
    private readonly HandControl HandControl;

    public CardCostModifiedChangeHandler(
        IViewParameters viewParameters,
        IAnimationService animationService,
        IScalingService scalingService,
        ResourceAnimation resourceAnimation,
        HandControl handControl)
        : base(animationService)
    {
        this.ViewParameters = viewParameters;
        this.ScalingService = scalingService;
        this.ResourceAnimation = resourceAnimation;
        this.HandControl = handControl;
    }

    public override Task Handle(CardCostModifiedViewStateChange stateChange)
    {
        // A fresh generator on each call, so the scatter differs every time the handler runs.
        var rand = new System.Random();

        var things = new List<(Resource, Vector2, Vector2)>();
        // Half the configured icon size, added to the card's raster position; for an icon size of
        // 40, the notional point sits 20 units in on each axis from the card's position.
        var effectiveIconSize = new Vector2(
            x: this.ViewParameters.Animation_ResourceBeingGenerated_IconSize * 0.5f,
            y: this.ViewParameters.Animation_ResourceBeingGenerated_IconSize * 0.5f);

        bool positive;
        // Zero counts as positive; with a zero dominant amount the loop adds no icons and an empty
        // list is animated.
        if (stateChange.ResourceAmount.ConvertedTotal < 0)
        {
            var handCardPos = this.HandControl.GetCardPositionRaster(stateChange.CardID);

            // eg. a recycled card
            positive = false;

            // All icons in this branch share this end point, so they converge on the card.
            var toPointNotional = new Vector2(handCardPos.x + effectiveIconSize.x, handCardPos.y + effectiveIconSize.y);

            // Only the dominant resource is drawn and other resources in the amount add no icons;
            // Abs turns an amount of -3 into 3 icons.
            var resourceImageCount = Math.Abs(stateChange.ResourceAmount.GetAmount(stateChange.ResourceAmount.DominantResource));
            for (var i = 0; i < resourceImageCount; i++)
            {
                // The x jitter lies in [-5%, +5%) of the logical width and the y offset in (-20%,
                // -10%] of the logical height; on a 1000 by 600 logical screen that is [-50, 50)
                // and (-120, -60].
                var fromPoint = new Vector2(
                    x: toPointNotional.x + (-0.05f + (float)rand.NextDouble() * 0.10f) * this.ScalingService.LogicalScreen.x,
                    y: toPointNotional.y + (-0.10f - (float)rand.NextDouble() * 0.10f) * this.ScalingService.LogicalScreen.y);

                things.Add((stateChange.ResourceAmount.DominantResource, toPointNotional, fromPoint));
            }
        }
        else
        {
            var handCardPos = this.HandControl.GetCardPositionRaster(stateChange.CardID);

            // eg. a charged card
            positive = true;

            // All icons in this branch share this start point, so they spread outward from the
            // card.
            var fromPointNotional = new Vector2(handCardPos.x + effectiveIconSize.x, handCardPos.y + effectiveIconSize.y);

            var resourceImageCount = Math.Abs(stateChange.ResourceAmount.GetAmount(stateChange.ResourceAmount.DominantResource));
            for (var i = 0; i < resourceImageCount; i++)
            {
                // Same scatter range as the negative branch, but used here as the destination
                // instead of the source.
                var toPoint = new Vector2(
                    x: fromPointNotional.x + (-0.05f + (float)rand.NextDouble() * 0.10f) * this.ScalingService.LogicalScreen.x,
                    y: fromPointNotional.y + (-0.10f - (float)rand.NextDouble() * 0.10f) * this.ScalingService.LogicalScreen.y);

                things.Add((stateChange.ResourceAmount.DominantResource, toPoint, fromPointNotional));
            }
        }

        // Move time is fixed at 0.4 while the gap between successive icons comes from the view
        // parameters.
        return this.AnimationService.RegisterAnimation(
            this.ResourceAnimation.AnimateResourceChangeAsync(
                things,
                isIncome: positive,
                fade: true,
                moveDuration: 0.4f,
                spacingDelay: this.ViewParameters.Animation_ResourceBeingGenerated_SpacingDelay));
    }
}
