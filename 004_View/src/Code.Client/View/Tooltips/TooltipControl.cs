/*
 * Holds one tooltip panel and the list of tooltips that asked to be shown, and each frame decides
 * whether to reveal the panel and where to place it beside the mouse. ShowTooltip and HideTooltip
 * both hide the panel, so the show delay restarts. Update reveals the panel once the newest entry
 * has waited longer than a delay that grows with mouse speed. It then positions the panel,
 * flipping it to the cursor's other side near screen edges. Subclasses size their content and
 * react to that flip through the virtual hooks.
 */
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Tooltips
{
    public class TooltipControl : UIControl
    {
        protected readonly IViewParameters ViewParameters;
        protected readonly IScalingService ScalingService;
        protected readonly UIMouseService UIMouseService;
        protected readonly UIDocument UIDocument;

        /// <summary>
        /// Cursor gap in unscaled units, which Update converts with InverseScale. Y is negative so
        /// that adding it lifts the panel above the cursor.
        /// </summary>
        protected const float MouseOffsetX = 8f;
        protected const float MouseOffsetY = -8f;

        protected bool IsAnchoredLeft { get; private set; } = true;

        private readonly VisualElement TooltipPanel;

        protected TooltipAnchor Anchor;

        /// <summary>
        /// Tooltips in request order, each with the time of its last show request. Only the last
        /// entry's time gates revealing the panel.
        /// </summary>
        private readonly List<(ITooltip tooltip, float time)> ShownTooltips = new List<(ITooltip tooltip, float time)>();

        public TooltipControl (IViewParameters viewParameters,
            IScalingService scalingService,
            UIMouseService uiMouseService,
            UIDocument uiDocument,
            string uxmlPath,
            string nameOfRoot,
            string nameOfTooltipPanel = "tooltip-panel"
            ) : base(uxmlPath, nameOfRoot)
        {
            ViewParameters = viewParameters;
            ScalingService = scalingService;
            UIMouseService = uiMouseService;
            UIDocument = uiDocument;

            TooltipPanel = Root.Q<VisualElement>(nameOfTooltipPanel);

            Anchor = TooltipAnchor.BottomLeft;
        }

        /// <summary>
        /// A tooltip that is already listed is left alone, keeping its time and its place in the
        /// list.
        /// </summary>
        public void ShowTooltip(ITooltip tooltip)
        {
            for (int i = 0; i < ShownTooltips.Count; i++)
            {
                if (ShownTooltips[i].tooltip == tooltip)
                {
                    return;
                }
            }
            ShownTooltips.Add((tooltip, Time.time));
            Hide();
        }

        /// <summary>
        /// Calling ShowTooltip on the new last entry lets it resend its content (CardTooltip and
        /// TextTooltip call SetCard or SetText). The control's ShowTooltip returns early for an
        /// entry already listed, so its time is refreshed by hand on the next line.
        /// </summary>
        public void HideTooltip(ITooltip tooltip)
        {
            ShownTooltips.RemoveAll(t => t.tooltip == tooltip);
            if (ShownTooltips.Count > 0)
            {
                ShownTooltips[^1].tooltip.ShowTooltip();
                ShownTooltips[^1] = (ShownTooltips[^1].tooltip, Time.time);
            }
            Hide();
        }

        /// <summary>
        /// TooltipController calls this while animations run, so no tooltip appears until the delay
        /// has passed again afterwards.
        /// </summary>
        public void ResetShowTimeForAllTooltips()
        {
            for (int i = 0; i < ShownTooltips.Count; i++)
            {
                ShownTooltips[i] = (ShownTooltips[i].tooltip, Time.time);
            }
            Hide();
        }

        public void Update()
        {
            // Mouse speed in pixels per second: a 5-pixel move over 0.02 s gives 250. The required
            // delay is the base delay plus speed times the factor, with the added part capped by
            // the max.
            var deltaX = Input.mousePositionDelta.x / Time.deltaTime;
            var deltaY = Input.mousePositionDelta.y / Time.deltaTime;
            var speed = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            var requiredDelay = ViewParameters.Tooltip_BaseDelay + Math.Min(ViewParameters.Tooltip_MaxDelayFromMouseMovement, speed * ViewParameters.Tooltip_MouseDeltaDelayFactor);

            if (!IsVisible && ShownTooltips.Count > 0)
            {
                if (ShownTooltips[^1].time <= Time.time - requiredDelay
                    && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
                {
                    Show();
                }
            }

            if (IsVisible)
            {
                var mousePosition = ScalingService.LogicalMousePosition;
                var screenSize = ScalingService.LogicalScreen;

                var offsetX = ScalingService.InverseScale(MouseOffsetX);
                var offsetY = ScalingService.InverseScale(MouseOffsetY);

                // Flip Y to a top-down origin to match the panel's left and top style values.
                mousePosition.y = screenSize.y - mousePosition.y;

                // Clearing right and bottom leaves only left and top to place the panel.
                TooltipPanel.style.right = StyleKeyword.Auto;
                TooltipPanel.style.bottom = StyleKeyword.Auto;

                var tooltipSize = CalculateTooltipSize();

                if (tooltipSize.x == 0)
                {
                    // Move off-screen to recalc and display the tooltip size
                    TooltipPanel.style.left = 10000;
                    TooltipPanel.style.top = 10000;
                }
                else if (Anchor is TooltipAnchor.BottomLeft)
                {
                    // The panel goes right of the cursor unless that crosses the right edge. With
                    // screen 1920, mouse 1800, width 300 and gap 8, 2108 > 1920, so left = 1800 -
                    // 8 - 300 = 1492. The hooks fire only when the side changes.
                    if (mousePosition.x + tooltipSize.x + offsetX > screenSize.x)
                    {
                        TooltipPanel.style.left = mousePosition.x - offsetX - tooltipSize.x;
                        if (IsAnchoredLeft)
                        {
                            IsAnchoredLeft = false;
                            AnchoringRight();
                        }
                    }
                    else
                    {
                        TooltipPanel.style.left = mousePosition.x + offsetX;
                        if (!IsAnchoredLeft)
                        {
                            IsAnchoredLeft = true;
                            AnchoringLeft();
                        }
                    }

                    // Above the cursor when the mouse is further from the top than the height plus
                    // the gap, otherwise below it.
                    if (mousePosition.y > tooltipSize.y - offsetY)
                    {
                        TooltipPanel.style.top = mousePosition.y + offsetY - tooltipSize.y;
                    }
                    else
                    {
                        TooltipPanel.style.top = mousePosition.y - offsetY;
                    }
                }
                else if (Anchor == TooltipAnchor.CenterLeft)
                {
                    if (mousePosition.x + tooltipSize.x + offsetX > screenSize.x)
                    {
                        TooltipPanel.style.left = mousePosition.x - offsetX - tooltipSize.x;
                        if (IsAnchoredLeft)
                        {
                            IsAnchoredLeft = false;
                            AnchoringRight();
                        }
                    }
                    else
                    {
                        TooltipPanel.style.left = mousePosition.x + offsetX;
                        if (!IsAnchoredLeft)
                        {
                            IsAnchoredLeft = true;
                            AnchoringLeft();
                        }
                    }

                    // Centred on the cursor but clamped to the screen. With height 400, screen
                    // 1080 and mouse y 1000, 1000 + 200 = 1200 > 1080, so top = 680.
                    if (mousePosition.y + tooltipSize.y / 2 > screenSize.y)
                    {
                        TooltipPanel.style.top = screenSize.y - tooltipSize.y;
                    }
                    else if (mousePosition.y - tooltipSize.y / 2 < 0)
                    {
                        TooltipPanel.style.top = 0;
                    }
                    else
                    {
                        TooltipPanel.style.top = mousePosition.y - tooltipSize.y / 2;
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            // Subclass hook that runs every Update, including frames where the panel stays hidden.
            OnUpdate();
        }

        /// <summary>
        /// Panel size after its transform scale. Subclasses override this to size their own
        /// content.
        /// </summary>
        protected virtual Vector2 CalculateTooltipSize()
        {
            return new Vector2(
                TooltipPanel.resolvedStyle.width * TooltipPanel.transform.scale.x,
                TooltipPanel.resolvedStyle.height * TooltipPanel.transform.scale.y
                );
        }

        protected virtual void AnchoringLeft() { }

        protected virtual void AnchoringRight() { }

        protected virtual void OnUpdate() { }
    }
}
