/*
 * Drives a tooltip for a scene object from Unity's mouse-over messages, and counts the pointer as
 * over the object only while it is not also over the UI document. OnMouseOver sets the raw flag
 * and flips the UI-adjusted flag. The adjusted flag's transitions show the tooltip, or hide it
 * through the shared TooltipControl. LateUpdate drops the adjusted state once the raw flag clears,
 * and disabling or destroying the component hides a tooltip that is still shown. Initialise and
 * SetTooltip must both run before the first mouse message, because those handlers use what they
 * store.
 */
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Tooltips
{
    internal class TooltipBehaviour : MonoBehaviour, ITooltipManager
    {
        protected TooltipControl TooltipControl { get; private set; }

        /// <summary>
        /// Raw state from OnMouseOver and OnMouseExit. IsMouseOverAdjustedForUI stays false while
        /// the pointer sits on UI above the object, even when this flag is true.
        /// </summary>
        private bool IsMouseOver;
        private bool IsMouseOverAdjustedForUI;
        private bool IsShowing;
        private ITooltip Tooltip;

        private UIDocument UIDocument;
        private UIMouseService UIMouseService;

        public void Initialise(
            UIDocument uiDocument,
            UIMouseService uiMouseService,
            TooltipControl tooltipControl)
        {
            UIDocument = uiDocument;
            UIMouseService = uiMouseService;
            TooltipControl = tooltipControl;
        }


        private void OnDisable()
        {
            if (IsMouseOverAdjustedForUI)
            {
                IsMouseOverAdjustedForUI = false;
                OnMouseExitAdjustedForUI();
            }
        }

        private void OnDestroy()
        {
            if (IsMouseOverAdjustedForUI)
            {
                IsMouseOverAdjustedForUI = false;
                OnMouseExitAdjustedForUI();
            }
        }

        private void OnMouseExit()
        {
            IsMouseOver = false;
        }

        private void OnMouseOver()
        {
            IsMouseOver = true;

            if (UIMouseService.IsPointerOverUI(UIDocument))
            {
                if (IsMouseOverAdjustedForUI)
                {
                    IsMouseOverAdjustedForUI = false;
                    OnMouseExitAdjustedForUI();
                }
            }
            else
            {
                if (!IsMouseOverAdjustedForUI)
                {
                    IsMouseOverAdjustedForUI = true;
                    OnMouseEnterAdjustedForUI();
                }
            }
        }

        /// <summary>
        /// Turns a raw exit into an adjusted exit. The check on IsMouseOverAdjustedForUI keeps
        /// HideTooltip from being called twice.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsMouseOver && IsMouseOverAdjustedForUI)
            {
                IsMouseOverAdjustedForUI = false;
                OnMouseExitAdjustedForUI();
            }
        }

        private void OnMouseEnterAdjustedForUI()
        {
            IsShowing = true;
            Tooltip.ShowTooltip();
        }

        private void OnMouseExitAdjustedForUI()
        {
            IsShowing = false;
            TooltipControl.HideTooltip(Tooltip);
        }

        /// <summary>
        /// Hiding first removes the tooltip from the control's list, so ShowTooltip adds it back
        /// with a fresh time and resends its content.
        /// </summary>
        protected void OnUpdate()
        {
            if (IsShowing)
            {
                TooltipControl.HideTooltip(Tooltip);
                Tooltip.ShowTooltip();
            }
        }

        public void SetTooltip(ITooltip tooltip)
        {
            Tooltip = tooltip;
        }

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
