/*
 * A draggable window built on UIControl. A mouse handler on the root moves the window panel while
 * the mouse is captured. An optional minimize button, and optionally a left click outside the
 * root, hide the window and raise Minimized. Show resets the panel's offset to zero, and
 * AnimateWindowResizingFromPoint grows the panel out from a given point into that position.
 */
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class WindowControl : UIControl
    {
        /// <summary>
        /// Raised after the window hides itself through the minimize button or an outside click,
        /// but not when Hide is called directly.
        /// </summary>
        public event Action Minimized;

        protected readonly UIMouseService UIMouseService;

        protected readonly Label WindowTitleLabel;

        private readonly VisualElement WindowPanel;

        /// <summary>
        /// Mouse and panel positions captured on mouse down; drag offsets are measured from them.
        /// </summary>
        private Vector2 DragStartMousePosition;
        private Vector2 DragStartElementPosition;

        public WindowControl(
            IAudioHelper audioHelper, 
            IMouseHandlerService mouseHandlerService, 
            UIMouseService uiMouseService,
            string uxmlPath, 
            string nameOfRoot, 
            string nameOfWindowPanel, 
            string nameOfMinimizeButton = null, 
            UIDocument uiDocument = null) 
            : base(uxmlPath, nameOfRoot) 
        {
            UIMouseService = uiMouseService;

            WindowPanel = Root.Q<VisualElement>(nameOfWindowPanel);
            WindowTitleLabel = Root.Q<Label>("window-title-label");

            var mouseHandler = mouseHandlerService.AddMouseHandler(Root);
            mouseHandler.OnMouseDown += OnMouseDown;
            mouseHandler.OnMouseMove += OnMouseMove;
            mouseHandler.OnMouseUp += OnMouseUp;

            if(nameOfMinimizeButton != null)
            {
                var minimizeButton = Root.Q<Button>(nameOfMinimizeButton);
                audioHelper.AddClickSound(minimizeButton);
                minimizeButton.clicked += () => { Hide(); Minimized?.Invoke(); };
            }

            // Outside-click closing is wired only when a UIDocument is given, because picking the
            // element under the mouse needs it. Only button 0 while visible counts, and the window
            // hides when the picked element is not inside Root according to IsChildOf.
            if(uiDocument != null)
            {
                mouseHandlerService.OnMouseButtonDown += (button) =>
                {
                    if(button == 0 && IsVisible && !this.UIMouseService.GetPickedElement(uiDocument).IsChildOf(Root))
                    {
                        Hide();
                        Minimized?.Invoke();
                    }
                };
            }

            // A top-left origin makes the scale animation grow from the same corner that the left
            // and top offsets position.
            WindowPanel.style.transformOrigin = new TransformOrigin(0f, 0f);
        }

        public override void Show()
        {
            base.Show();

            // Clears any drag offset so a reopened window starts at its layout position.
            WindowPanel.style.left = 0f;
            WindowPanel.style.top = 0f;
        }

        public async Task AnimateWindowResizingFromPoint(Vector2 point, float duration, CancellationToken token = default)
        {
            // Hidden first so the panel is not seen at full size before the tween starts.
            WindowPanel.style.opacity = 0;

            await Task.Yield();
            // Cancellation is checked only here, after the yield; a running sequence is not
            // stopped by the token.
            token.ThrowIfCancellationRequested();

            var sequence = DOTween.Sequence();
            // The start offset places the panel's corner at the point. For example, a point at
            // (400,300) and a panel at (100,100) start the offset at (300,200), then tween it to
            // zero while scale goes from 0 to 1 and opacity from 0 to 1, all in parallel through
            // Join.
            var origin = (point - WindowPanel.worldBound.position);
            sequence.Join(DOVirtual.Vector2(origin, Vector2.zero, duration, (value) =>
            {
                WindowPanel.style.left = new StyleLength(new Length(value.x, LengthUnit.Pixel));
                WindowPanel.style.top = new StyleLength(new Length(value.y, LengthUnit.Pixel));
            }).SetEase(Ease.OutSine));
            sequence.Join(DOVirtual.Vector2(Vector2.zero, Vector2.one, duration, (value) =>
            {
                WindowPanel.style.scale = value;
            }).SetEase(Ease.OutSine));
            sequence.Join(DOVirtual.Float(0f, 1f, duration, (value) =>
            {
                WindowPanel.style.opacity = value;
            }).SetEase(Ease.OutCubic));

            await sequence.WaitForCompletionAsync();
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            DragStartMousePosition = evt.mousePosition;
            // Reads the inline left and top values set by Show or an earlier drag.
            DragStartElementPosition = new Vector2(WindowPanel.style.left.value.value, WindowPanel.style.top.value.value);
            // Capture keeps move and up events routed to Root even when the pointer leaves it.
            MouseCaptureController.CaptureMouse(Root);
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (MouseCaptureController.HasMouseCapture(Root))
            {
                // For example, a press at (100,50) and a move to (130,70) give a drag of (30,20),
                // added to the panel's starting offset.
                var dragVector = evt.mousePosition - DragStartMousePosition;
                WindowPanel.style.left = DragStartElementPosition.x + dragVector.x;
                WindowPanel.style.top = DragStartElementPosition.y + dragVector.y;
            }
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if(MouseCaptureController.HasMouseCapture(Root))
            {
                MouseCaptureController.ReleaseMouse(Root);
            }
        }
    }
}
