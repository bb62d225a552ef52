/*
 * Ticks every registered TooltipControl once per frame, skipping all ticks while the animation
 * service reports animating. Each time the service raises OnAnimating, it restarts every control's
 * show delays. Initialize must run before the first Update, which reads AnimationService.
 */
using Telmetra.Thronedream.View.Animation;
using System.Collections.Generic;
using UnityEngine;

namespace Telmetra.Thronedream.View.Tooltips
{
    internal class TooltipController : MonoBehaviour
    {
        private readonly List<TooltipControl> TooltipControls = new();
        private IAnimationService AnimationService;

        public void Initialize(
            IAnimationService animationService)
        {
            AnimationService = animationService;
            AnimationService.OnAnimating += () =>
            {
                for (int i = 0; i < TooltipControls.Count; i++)
                {
                    TooltipControls[i].ResetShowTimeForAllTooltips();
                }
            };
        }

        private void Update()
        {
            if (!AnimationService.IsAnimating)
            {
                for (int i = 0; i < TooltipControls.Count; i++)
                {
                    TooltipControls[i].Update();
                }
            }
        }

        /// <summary>
        /// A control already registered is ignored, so each one is updated once per frame.
        /// </summary>
        public void RegisterTooltip(TooltipControl tooltipControl)
        {
            if (!TooltipControls.Contains(tooltipControl))
            {
                TooltipControls.Add(tooltipControl);
            }
        }
    }
}
