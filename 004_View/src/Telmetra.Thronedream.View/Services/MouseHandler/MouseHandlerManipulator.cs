/*
 * Mouse manipulator for a visual element that forwards enter, leave, down, up and move events to
 * subscribers, but drops them all while the animation service reports an animation. Because real
 * leave and up events are dropped then, the start of an animation makes it send a synthetic leave
 * if the pointer was inside and a synthetic up if a press is pending. When the animation stops, it
 * picks the element under the cursor and sends a synthetic enter if that element is the target or
 * inside it.
 */
using System;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Mouse;

internal class MouseHandlerManipulator : MouseManipulator, IVisualElementMouseHandler
{
    private readonly IAnimationService AnimationService;
    
    public event Action<MouseEnterEvent>? OnMouseEnter;

    public event Action<MouseLeaveEvent>? OnMouseLeave;

    public event Action<MouseDownEvent>? OnMouseDown;

    public event Action<MouseUpEvent>? OnMouseUp;

    public event Action<MouseMoveEvent>? OnMouseMove;
    
    /// <summary>
    /// Tracks hover as last reported to subscribers, so the synthetic leave is sent only for an
    /// enter they actually saw.
    /// </summary>
    private bool IsMouseInside;

    /// <summary>
    /// Press not yet matched by an up. Its button and click count are reused for the synthetic up.
    /// </summary>
    private MouseDownEvent? LastMouseDownEvent;

    public MouseHandlerManipulator(IAnimationService animationService)
    {
        AnimationService = animationService;

        AnimationService.OnAnimating += () =>
        {
            // Runs only while attached to an element that is in a panel, since converting the
            // mouse position needs the panel.
            if (target?.panel != null)
            {
                if (IsMouseInside)
                {
                    IsMouseInside = false;
                    if (OnMouseLeave is not null)
                    {
                        using var evt = MouseLeaveEvent.GetPooled(
                            RuntimePanelUtils.ScreenToPanel(target.panel, Input.mousePosition).ToPhysicalRasterCoords(),
                            0,
                            0,
                            Vector2.zero);
                        OnMouseLeave.Invoke(evt);
                    }
                }

                if (LastMouseDownEvent is not null)
                {
                    // Cleared before invoking, so a pending press yields a single synthetic up.
                    var lastMouseDownEvent = LastMouseDownEvent;
                    LastMouseDownEvent = null;
                    if (OnMouseUp is not null)
                    {
                        using var evt = MouseUpEvent.GetPooled(
                            RuntimePanelUtils.ScreenToPanel(target.panel, Input.mousePosition).ToPhysicalRasterCoords(),
                            lastMouseDownEvent.button,
                            lastMouseDownEvent.clickCount,
                            Vector2.zero);
                        OnMouseUp.Invoke(evt);
                    }
                }
            }
        };
        AnimationService.OnAnimatingStop += () =>
        {
            if (target?.panel is IPanel panel)
            {
                // Input.mousePosition counts y up from the bottom, so y is flipped before picking
                // in panel space. On a 1080-pixel screen, y 100 becomes 980.
                var screenPosition = (Vector2)Input.mousePosition;
                screenPosition.y = Screen.height - screenPosition.y;
                var p = RuntimePanelUtils.ScreenToPanel(panel, screenPosition);
                var visualElement = panel.Pick(p);
                
                if (visualElement == target || visualElement.IsChildOf(target))
                {
                    IsMouseInside = true;
                    if (OnMouseEnter is not null)
                    {
                        using var evt = MouseEnterEvent.GetPooled(
                            RuntimePanelUtils.ScreenToPanel(panel, Input.mousePosition).ToPhysicalRasterCoords(),
                            0,
                            0,
                            Vector2.zero);
                        OnMouseEnter.Invoke(evt);
                    }
                }
            }
        };
    }

    protected override void RegisterCallbacksOnTarget()
    {
        target.RegisterCallback<MouseEnterEvent>(OnMouseEnterEvent);
        target.RegisterCallback<MouseLeaveEvent>(OnMouseLeaveEvent);
        target.RegisterCallback<MouseDownEvent>(OnMouseDownEvent);
        target.RegisterCallback<MouseUpEvent>(OnMouseUpEvent);
        target.RegisterCallback<MouseMoveEvent>(OnMouseMoveEvent);
    }

    protected override void UnregisterCallbacksFromTarget()
    {
        target.UnregisterCallback<MouseEnterEvent>(OnMouseEnterEvent);
        target.UnregisterCallback<MouseLeaveEvent>(OnMouseLeaveEvent);
        target.UnregisterCallback<MouseDownEvent>(OnMouseDownEvent);
        target.UnregisterCallback<MouseUpEvent>(OnMouseUpEvent);
        target.UnregisterCallback<MouseMoveEvent>(OnMouseMoveEvent);
    }

    private void OnMouseEnterEvent(MouseEnterEvent evt)
    {
        // Each handler ignores events during animation without touching state, leaving the
        // animation callbacks to reconcile hover and press afterward.
        if (!AnimationService.IsAnimating)
        {
            IsMouseInside = true;
            OnMouseEnter?.Invoke(evt);
        }
    }

    private void OnMouseLeaveEvent(MouseLeaveEvent evt)
    {
        if (!AnimationService.IsAnimating)
        {
            IsMouseInside = false;
            OnMouseLeave?.Invoke(evt);
        }
    }

    private void OnMouseDownEvent(MouseDownEvent evt)
    {
        if (!AnimationService.IsAnimating)
        {
            LastMouseDownEvent = evt;
            OnMouseDown?.Invoke(evt);
        }
    }

    private void OnMouseUpEvent(MouseUpEvent evt)
    {
        if (!AnimationService.IsAnimating)
        {
            // A real up clears the pending press, so the next animation start sends no extra up.
            LastMouseDownEvent = null;
            OnMouseUp?.Invoke(evt);
        }
    }

    private void OnMouseMoveEvent(MouseMoveEvent evt)
    {
        if (!AnimationService.IsAnimating)
        {
            OnMouseMove?.Invoke(evt);
        }
    }
}
