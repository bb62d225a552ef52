/*
 * Places and reveals the small event window for three kinds of view change, which the constructor
 * sets as HandledTypes. Each branch writes the text, parks the window off-screen, shows it and
 * yields twice before reading its resolved width and height to position it. The condition branch
 * anchors the window left of a card in the global conditions panel. The board branch first moves
 * the camera onto the source cell and anchors the window right of it; both of these then play a
 * short resize animation. The non-blocking branch only positions the window between the metrics
 * and hand panels.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class SmallEventChangesHandler : ChangeHandler
    {
        private readonly IViewParameters ViewParameters;
        private readonly IViewSettings ViewSettings;
        private readonly IBoardController BoardController;
        private readonly ICameraController CameraController;
        private readonly SmallEventControl SmallEventControl;
        private readonly GlobalConditionsControl GlobalConditionsControl;
        private readonly MetricsControl MetricsControl;
        private readonly HandControl HandControl;

        public SmallEventChangesHandler(
            IAnimationService animationService,
            IViewParameters viewParameters,
            IViewSettings viewSettings,
            IBoardController boardController,
            ICameraController cameraController,
            SmallEventControl smallEventControl,
            GlobalConditionsControl globalConditionsControl,
            MetricsControl metricsControl,
            HandControl handControl) : base(animationService)
        {
            this.ViewParameters = viewParameters;
            ViewSettings = viewSettings;
            this.BoardController = boardController;
            this.CameraController = cameraController;
            this.SmallEventControl = smallEventControl;
            GlobalConditionsControl = globalConditionsControl;
            MetricsControl = metricsControl;
            HandControl = handControl;

            this.HandledTypes = ImmutableArray.ToImmutableArray(new Type[]
            {
                typeof (SmallEventOnActiveConditionViewStateChange),
                typeof (SmallEventOnBoardViewStateChange),
                typeof (NonBlockingSmallEventViewStateChange)
            });
        }

        public override async Task Handle(IViewStateChange change)
        {
            if (change is SmallEventOnActiveConditionViewStateChange conditionChange)
            {
                SmallEventControl.UpdateText(conditionChange.Text, true);
                // Parking the root at 10000 keeps it out of sight while it is shown and laid out
                // with the new text.
                SmallEventControl.Root.style.left = 10000;
                SmallEventControl.Root.style.top = 10000;
                SmallEventControl.Show();

                // Two yields give the UI time to lay out the window, because the resolvedStyle
                // width and height read below depend on that layout pass.
                await Task.Yield();
                await Task.Yield();

                Vector2 point = GlobalConditionsControl.GetCardPositionLogicalRaster(conditionChange.CardID);
                // The card point is moved down by half the card height: with point (800, 200) and
                // a card height of 300 this gives (800, 350). CardSize is integral, so an odd
                // height is halved with truncation.
                var essentialPoint = new Vector3(point.x, point.y + ViewParameters.CardSize.y / 2);

                // The window's right edge ends 64 units left of that point, and the window is
                // centred vertically on it; a 400 by 100 window gives left 336 and top 300.
                SmallEventControl.Root.style.left = essentialPoint.x - 64 - SmallEventControl.Root.resolvedStyle.width;
                SmallEventControl.Root.style.top = essentialPoint.y - SmallEventControl.Root.resolvedStyle.height / 2;

                await SmallEventControl.AnimateWindowResizingFromOffset(essentialPoint, 0.2f);
            }
            else if (change is SmallEventOnBoardViewStateChange boardChange)
            {
                var rasterFocus = ViewParameters.BoardViewRectRaster.center;
                Rect sourceRect;

                // Owned locations and local conditions use the location rectangle without the
                // condition variant; every other card, owned or not, uses the token rectangle for
                // its card ID.
                if (boardChange.IsOwnedByPlayer &&
                    (boardChange.CardType == Core.CardType.Location || boardChange.CardType == Core.CardType.LocalCondition))
                {
                    sourceRect = BoardController.GetLocationXZQuad(boardChange.RelatedBoardPosition, false);
                }
                else
                {
                    sourceRect = BoardController.GetTokenXZQuad(boardChange.RelatedBoardPosition, boardChange.CardID);
                }

                // Both calls frame the same four XZ corners around the board view centre; only
                // when map zoom changes are allowed is the small event camera distance passed as
                // well.
                if (ViewSettings.AnimationsCanChangeMapZoom)
                {
                    await CameraController.MoveCameraToFaceCentroidAsync(rasterFocus,
                        ViewParameters.CameraDistanceOnSmallEvent,
                        new Vector3(sourceRect.x, 0, sourceRect.y), //topleft
                        new Vector3(sourceRect.x, 0, sourceRect.y + sourceRect.height), //bottomleft
                        new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y + sourceRect.height), //bottomright
                        new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y)); //topright
                }
                else
                {
                    await CameraController.MoveCameraToFaceCentroidAsync(rasterFocus,
                        new Vector3(sourceRect.x, 0, sourceRect.y), //topleft
                        new Vector3(sourceRect.x, 0, sourceRect.y + sourceRect.height), //bottomleft
                        new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y + sourceRect.height), //bottomright
                        new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y)); //topright
                }

                SmallEventControl.UpdateText(boardChange.Text, true);
                SmallEventControl.Root.style.left = 10000;
                SmallEventControl.Root.style.top = 10000;
                SmallEventControl.Show();

                await Task.Yield();
                await Task.Yield();

                // Halfway between the top-right and bottom-right corners, with Z set to the
                // rectangle's centre, is the middle of the rectangle's right edge; with x 2, y 4,
                // width 3 and height 2 that is (5, 0, 5).
                var tmp = Vector3.Lerp(
                    new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y), //topright
                    new Vector3(sourceRect.x + sourceRect.width, 0, sourceRect.y + sourceRect.height), 0.5f);//bottomright

                var midpoint = new Vector3(tmp.x, 0, sourceRect.center.y);
                var logicalRasterCenter = CameraController.GetLogicalRasterPos(midpoint);

                // The point is projected after the camera move has been awaited, so it matches the
                // final view; the window starts 64 units to its right and is centred vertically.
                SmallEventControl.Root.style.left = logicalRasterCenter.x + 64;
                SmallEventControl.Root.style.top = logicalRasterCenter.y - SmallEventControl.Root.resolvedStyle.height / 2;

                await SmallEventControl.AnimateWindowResizingFromOffset(rasterFocus, 0.2f);
            }
            else if (change is NonBlockingSmallEventViewStateChange nonBlockingChange)
            {
                SmallEventControl.UpdateText(nonBlockingChange.Text, false);
                SmallEventControl.Root.style.left = 10000;
                SmallEventControl.Root.style.top = 10000;
                SmallEventControl.Show();

                await Task.Yield();
                await Task.Yield();

                // Get the resolved geometry of both panels in panel-local pixels.
                float leftPanelRight = MetricsControl.Root.worldBound.position.x +
                    MetricsControl.Root.resolvedStyle.width + MetricsControl.Root.resolvedStyle.marginLeft;
                // This is the hand root's world-bound x, so leftPanelOffset is the gap between the
                // metrics panel's right side (x plus width plus left margin) and the hand panel.
                float rightPanelRightEdge = HandControl.Root.worldBound.position.x;

                float leftPanelOffset = rightPanelRightEdge - leftPanelRight;

                // Anchor to the left edge.
                float left = leftPanelRight + leftPanelOffset;

                // Anchor to the bottom edge with the same margin from the bottom:

                SmallEventControl.Root.style.left = left;
                // The window's bottom sits that same gap above the hand panel's top: metrics
                // ending at 300 and the hand at x 500, y 900 give a gap of 200, left 500 and, for
                // a 100-high window, top 600.
                SmallEventControl.Root.style.top = HandControl.Root.worldBound.position.y - SmallEventControl.Root.resolvedStyle.height - leftPanelOffset;
            }
            else
                throw new ArgumentException($"Unexpected change type: {change.GetType()}", nameof(change));
        }
    }
}
