/*
 * Animates resource icons that fly across an overlay panel with DOTween and updates the metrics
 * display as each icon sets off or arrives. Three entry points turn their input into movements,
 * each holding a resource, start and end points, a start action and an end action. All three pass
 * these to AnimateResourceIconMovementAsync, which reorders them and staggers them by index. It
 * can fade them and returns a task for the whole combined sequence. For a loss, one icon per unit
 * leaves the resource's metric icon and decrements it as it starts. For a gain, one icon per unit
 * flies to the metric icon and increments it on arrival.
 */
using DG.Tweening;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Shares the overlay panel and metrics control of the game view. Each increment or decrement
    /// changes the displayed amount by exactly one and plays the same sound effect.
    /// </summary>
    internal class ResourceAnimation
    {
        private readonly IScalingService ScalingService;
        private readonly IImageCache ImageCache;
        private readonly IViewParameters ViewParameters;
        private readonly IAudioService AudioService;
        private readonly GameControl GameControl;
        private readonly MetricsControl MetricsControl;

        public ResourceAnimation(IScalingService scalingService, IImageCache imageCache, IViewParameters viewParameters, IAudioService audioService, GameControl gameControl, MetricsControl metricsControl)
        {
            ScalingService = scalingService;
            ImageCache = imageCache;
            ViewParameters = viewParameters;
            AudioService = audioService;
            GameControl = gameControl;
            MetricsControl = metricsControl;
        }

        public Task AnimateResourceModifiedAsync(ResourceAmount resourceAmount)
        {
            var random = new System.Random();
            var movementDetails = new List<(Resource resource, Vector2 start, Vector2 end, Action incrementAction, Action decrementAction)>();

            // Iterates every Resource enum value; a value missing from the switches below throws
            // NotImplementedException only if its amount is non-zero.
            foreach (Resource resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                var modificationAmount = resourceAmount.GetAmount(resource);

                if (modificationAmount < 0)
                {
                    // Runs once per lost unit; an amount of -3 loops with i at -3, -2 and -1,
                    // giving three icons.
                    for (int i = modificationAmount; i < 0; i++)
                    {
                        var startPosition = MetricsControl.GetIconCentreRaster(resource);
                        // Picks a random point in the central band of the screen, 40% to 60% along
                        // each axis; a logical width of 1920 gives x between 768 and 1152.
                        var endPosition = new Vector2(ScalingService.LogicalScreen.x * (0.4f + ((float)random.NextDouble() * 0.2f)), ScalingService.LogicalScreen.y * (0.4f + ((float)random.NextDouble() * 0.2f)));
                        Action decrementAction = resource switch
                        {
                            Resource.Gold => DecrementGold,
                            Resource.Supplies => DecrementSupplies,
                            Resource.Influence => DecrementInfluence,
                            _ => throw new NotImplementedException()
                        };
                        // The decrement sits in the start-action slot, so the metric drops as the
                        // icon leaves.
                        movementDetails.Add((resource, startPosition, endPosition, decrementAction, null));
                    }
                }
                else if (modificationAmount > 0)
                {
                    for (int i = 0; i < modificationAmount; i++)
                    {
                        var startPosition = new Vector2(ScalingService.LogicalScreen.x * (0.4f + ((float)random.NextDouble() * 0.2f)), ScalingService.LogicalScreen.y * (0.4f + ((float)random.NextDouble() * 0.2f)));
                        var endPosition = MetricsControl.GetIconCentreRaster(resource);
                        Action incrementAction = resource switch
                        {
                            Resource.Gold => IncrementGold,
                            Resource.Supplies => IncrementSupplies,
                            Resource.Influence => IncrementInfluence,
                            _ => throw new NotImplementedException()
                        };
                        // The increment sits in the end-action slot, so the metric rises when the
                        // icon lands.
                        movementDetails.Add((resource, startPosition, endPosition, null, incrementAction));
                    }
                }
            }

            // One fade type covers every icon, so when the converted total is negative even the
            // gained icons fade out at the end.
            var movementType = resourceAmount.ConvertedTotal >= 0 ? ResourceMovementType.FadeInAtStart : ResourceMovementType.FadeOutAtEnd;
            return AnimateResourceIconMovementAsync(movementDetails, movementType);
        }

        /// <summary>
        /// Icons start at the caller's positions, fly to each resource's metric icon and increment
        /// it on arrival, without any fade.
        /// </summary>
        public Task AnimateResourceIncomeAsync(IReadOnlyList<(Resource resource, Vector2 location)> resourceList)
        {
            var movementDetails = new List<(Resource resource, Vector2 start, Vector2 end, Action incrementAction, Action decrementAction)>();

            for (int i = 0; i < resourceList.Count; i++)
            {
                (var resource, var location) = resourceList[i];
                var startPosition = location;
                var endPosition = MetricsControl.GetIconCentreRaster(resource);
                Action incrementAction = resource switch
                {
                    Resource.Gold => IncrementGold,
                    Resource.Supplies => IncrementSupplies,
                    Resource.Influence => IncrementInfluence,
                    _ => throw new NotImplementedException()
                };
                movementDetails.Add((resource, startPosition, endPosition, null, incrementAction));
            }

            return AnimateResourceIconMovementAsync(movementDetails, ResourceMovementType.None);
        }

        /// <summary>
        /// The actions here only play the sound; the metrics are not changed. With isIncome the
        /// sound plays when each icon arrives, otherwise when it sets off.
        /// </summary>
        public Task AnimateResourceChangeAsync(IReadOnlyList<(Resource resource, Vector2 start, Vector2 end)> resourceList, bool isIncome, bool fade, float moveDuration, float spacingDelay)
        {
            var movementDetails = new List<(Resource resource, Vector2 start, Vector2 end, Action incrementAction, Action decrementAction)>();

            for (int i = 0; i < resourceList.Count; i++)
            {
                var resourceChange = resourceList[i];
                Action decrementAction = null;
                Action incrementAction = null;

                if (isIncome)
                {
                    incrementAction = SoundEffect;
                }
                else
                {
                    decrementAction = SoundEffect;
                }

                // The tuple order is (start action, end action), so decrementAction runs at
                // departure and incrementAction on arrival.
                movementDetails.Add((resourceChange.resource, resourceChange.start, resourceChange.end, decrementAction, incrementAction));
            }

            var movementType = ResourceMovementType.None;
            if (fade)
            {
                movementType = isIncome ? ResourceMovementType.FadeInAtStart : ResourceMovementType.FadeOutAtEnd;
            }

            return AnimateResourceIconMovementAsync(movementDetails, movementType, moveDuration, spacingDelay);
        }

        /// <summary>
        /// Uses the configured duration and spacing delay from the view parameters.
        /// </summary>
        public Task AnimateResourceIconMovementAsync(IReadOnlyList<(Resource resource, Vector2 start, Vector2 end, Action startAction, Action endAction)> resourceMovements, ResourceMovementType fadeType) => AnimateResourceIconMovementAsync(resourceMovements, fadeType, ViewParameters.Animation_ResourceBeingGenerated_Duration, ViewParameters.Animation_ResourceBeingGenerated_SpacingDelay);

        public Task AnimateResourceIconMovementAsync(IReadOnlyList<(Resource resource, Vector2 start, Vector2 end, Action startAction, Action endAction)> resourceMovements, ResourceMovementType fadeType, float moveDuration, float spacingDelay)
        {
            // The stagger delay below comes from each movement's index in this reordered list, not
            // from the caller's order.
            var movements = resourceMovements.ToShuffled();
            var sequence = DOTween.Sequence();

            for (int i = 0; i < movements.Count; i++)
            {
                var resourceMovement = movements[i];

                var sprite = ImageCache.GetSprite($"resource:Icons/metric-{movements[i].resource.ToString().ToLower()}");
                var icon = new VisualElement();
                GameControl.OverPanel.Add(icon);
                icon.style.position = Position.Absolute;
                // Parks the icon far off-screen so it stays out of view until its delayed movement
                // tween first writes left and top.
                icon.style.left = 10000;
                icon.style.top = 10000;
                icon.style.backgroundImage = new StyleBackground(sprite);
                icon.style.width = ViewParameters.Animation_ResourceBeingGenerated_IconSize;
                icon.style.height = ViewParameters.Animation_ResourceBeingGenerated_IconSize;

                // Shifts by half the icon size so its centre travels between the given points;
                // with size 40, start (500, 300) becomes top-left (480, 280).
                var startPosition = new Vector2(resourceMovement.start.x - (icon.style.width.value.value / 2), resourceMovement.start.y - (icon.style.height.value.value / 2));
                var endPosition = new Vector2(resourceMovement.end.x - (icon.style.width.value.value / 2), resourceMovement.end.y - (icon.style.height.value.value / 2));

                var tweenSequence = DOTween.Sequence();

                // Each icon starts i times spacingDelay later; with a spacing of 0.05 the fourth
                // icon (i = 3) waits 0.15 before it moves, then eases in cubically toward the end
                // point.
                var movementTween = DOVirtual.Vector2(startPosition, endPosition, moveDuration, value =>
                {
                    icon.style.left = new StyleLength(new Length(value.x, LengthUnit.Pixel));
                    icon.style.top = new StyleLength(new Length(value.y, LengthUnit.Pixel));
                }).SetEase(Ease.InCubic).SetDelay(i * spacingDelay);

                tweenSequence.Join(movementTween);

                if (fadeType == ResourceMovementType.FadeOutAtEnd)
                {
                    var fadeTween = DOVirtual.Float(1, 0, ViewParameters.Animation_ResourceBeingGenerated_FadeDuration, value =>
                    {
                        icon.style.opacity = value;
                    }).SetEase(Ease.InCubic).SetDelay((i * spacingDelay) + moveDuration - ViewParameters.Animation_ResourceBeingGenerated_FadeDuration);

                    tweenSequence.Join(fadeTween);
                }
                else if (fadeType == ResourceMovementType.FadeInAtStart)
                {
                    // Unlike the fade-out, this fade has no stagger delay.
                    var fadeTween = DOVirtual.Float(0, 1, ViewParameters.Animation_ResourceBeingGenerated_FadeDuration, value =>
                    {
                        icon.style.opacity = value;
                    }).SetEase(Ease.OutCubic);

                    tweenSequence.Join(fadeTween);
                }

                // Joined rather than appended, so the start action runs at the beginning of this
                // icon's sub-sequence and not after its movement.
                tweenSequence.JoinCallback(() =>
                {
                    resourceMovement.startAction?.Invoke();
                });

                // Appended after the joined tweens, so it runs only once the longest of them,
                // delay included, has finished, and then it removes the icon from the panel.
                tweenSequence.AppendCallback(() =>
                {
                    resourceMovement.endAction?.Invoke();
                    icon.RemoveFromHierarchy();
                });

                // Joining runs every icon's sub-sequence in parallel, so the whole sequence lasts
                // until the last-staggered icon finishes.
                sequence.Join(tweenSequence);
            }

            return sequence.WaitForCompletionAsync();
        }

        /// <summary>
        /// Called once per icon, so a gain of five gold produces five sounds and five single-unit
        /// increments.
        /// </summary>
        private void IncrementGold()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Gold, 1);
        }

        private void IncrementSupplies()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Supplies, 1);
        }

        private void IncrementInfluence()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Influence, 1);
        }

        private void DecrementGold()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Gold, -1);
        }

        private void DecrementSupplies()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Supplies, -1);
        }

        private void DecrementInfluence()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
            MetricsControl.ModifyAmount(Resource.Influence, -1);
        }

        /// <summary>
        /// Plays the shared effect without touching the metrics; used by
        /// AnimateResourceChangeAsync.
        /// </summary>
        private void SoundEffect()
        {
            AudioService.PlayEffect("Audio/Effects/resource_change");
        }

        /// <summary>
        /// None leaves opacity unchanged. FadeInAtStart goes from 0 to 1 over the fade duration at
        /// the start. FadeOutAtEnd goes from 1 to 0 and is timed to end as the icon arrives.
        /// </summary>
        public enum ResourceMovementType
        {
            None,
            FadeInAtStart,
            FadeOutAtEnd
        }
    }
}
