/*
 * Attaches a tooltip to a UI Toolkit element as a manipulator. Entering the element shows the
 * tooltip, and leaving it hides the tooltip through the shared TooltipControl. Detaching from the
 * panel, an inline display of none after a geometry change, and a half-second poll for hidden
 * visibility also hide a tooltip that is still showing. SetTooltip must be called before the
 * pointer first enters, since the handlers use Tooltip.
 */
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Tooltips
{
    public class TooltipElement : MouseManipulator, ITooltipManager
    {
        private readonly TooltipControl TooltipControl;
        private ITooltip Tooltip;
        private bool IsShowing;

        private IVisualElementScheduledItem VisibilityPoller;

        public TooltipElement(TooltipControl tooltipControl)
        {
            TooltipControl = tooltipControl;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseEnterEvent>(OnMouseEnter);
            target.RegisterCallback<MouseLeaveEvent>(OnMouseLeave);
            target.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            target.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

            // Polls every 500 ms. The handle is kept so that unregistering can pause it.
            VisibilityPoller = target.schedule.Execute(CheckVisibility).Every(500);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
            target.UnregisterCallback<MouseLeaveEvent>(OnMouseLeave);
            target.UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            target.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);

            VisibilityPoller?.Pause();
            VisibilityPoller = null;
        }

        private void OnMouseEnter(MouseEnterEvent evt)
        {
            IsShowing = true;
            Tooltip.ShowTooltip();
        }

        private void OnMouseLeave(MouseLeaveEvent evt)
        {
            IsShowing = false;
            TooltipControl.HideTooltip(Tooltip);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            // IsShowing guards against hiding twice when both a leave and a detach occur.
            if (IsShowing)
            {
                IsShowing = false;
                TooltipControl.HideTooltip(Tooltip);
            }
        }

        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            if (IsShowing && target.style.display == DisplayStyle.None)
            {
                IsShowing = false;
                TooltipControl.HideTooltip(Tooltip);
            }
        }

        private void CheckVisibility(TimerState state)
        {
            if (IsShowing && target.style.visibility == Visibility.Hidden)
            {
                IsShowing = false;
                TooltipControl.HideTooltip(Tooltip);
            }
        }

        public void SetTooltip(ITooltip tooltip)
        {
            Tooltip = tooltip;
        }

        /// <summary>
        /// Hiding and then showing makes the control receive fresh content. This happens only while
        /// the pointer is over the element.
        /// </summary>
        public void OnTooltipModified()
        {
            if (IsShowing)
            {
                TooltipControl.HideTooltip(Tooltip);
                Tooltip.ShowTooltip();
            }
        }
    }
}
