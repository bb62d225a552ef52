/*
 * Turns a resources-generated view change into one resource income animation. Each generated
 * resource, whether it comes from a location, a condition or a token, gets a random point inside
 * that source's XZ rectangle on the board. The camera controller then projects that point to a
 * logical raster position. The resulting list keeps the order locations, then conditions, then
 * tokens, and goes in one call to ResourceAnimation, whose task is registered with the animation
 * service and awaited.
 */
using System.Threading.Tasks;
using UnityEngine;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class ResourcesGeneratedChangeHandler : ChangeHandler<ResourcesGeneratedViewStateChange>
    {
        private readonly ICameraController CameraController;
        private readonly IBoardController BoardController;
        private readonly ResourceAnimation ResourceAnimation;

        public ResourcesGeneratedChangeHandler(
            ICameraController cameraController,
            IAnimationService animationService,
            IBoardController boardController,
            ResourceAnimation resourceAnimation) : base(animationService)
        {
            this.CameraController = cameraController;
            this.BoardController = boardController;
            this.ResourceAnimation = resourceAnimation;
        }

        public override async Task Handle(ResourcesGeneratedViewStateChange change)
        {
            // One generator serves all three loops in a call; NextDouble returns a value in [0,
            // 1), so each random offset stays inside its rectangle.
            var rng = new System.Random();

            var generatedResources = new System.Collections.Generic.List<(Core.Resource resource, Vector2 logicalRasterPos)>();

            // Process locations
            for (int i = 0; i < change.GeneratedByLocation.Count; i++)
            {
                var (resource, boardPos, locationView) = change.GeneratedByLocation[i];

                // The flag is true only when the location view has a condition view; a null
                // location view gives false, so the board controller is asked for the plain
                // location quad.
                var quad = BoardController.GetLocationXZQuad(boardPos, locationView?.ConditionView != null);
                // Rect x and y map to world X and Z: with quad.x 2, width 4 and a random 0.5,
                // randX is 0.5 × 4 + 2 = 4.
                var randX = (float)rng.NextDouble() * quad.width + quad.x;
                var randZ = (float)rng.NextDouble() * quad.height + quad.y;

                var rasterPos = CameraController.GetLogicalRasterPos(new Vector3(randX, 0, randZ));
                generatedResources.Add((resource, rasterPos));
            }

            // Process conditions
            for (int i = 0; i < change.GeneratedByCondition.Count; i++)
            {
                var (resource, boardPos) = change.GeneratedByCondition[i];

                var quad = BoardController.GetConditionXZQuad(boardPos);
                var randX = (float)rng.NextDouble() * quad.width + quad.x;
                var randZ = (float)rng.NextDouble() * quad.height + quad.y;

                var rasterPos = CameraController.GetLogicalRasterPos(new Vector3(randX, 0, randZ));
                generatedResources.Add((resource, rasterPos));
            }

            // Process tokens
            for (int i = 0; i < change.GeneratedByToken.Count; i++)
            {
                var (resource, boardPos, cardID) = change.GeneratedByToken[i];

                var quad = BoardController.GetTokenXZQuad(boardPos, cardID);
                var randX = (float)rng.NextDouble() * quad.width + quad.x;
                var randZ = (float)rng.NextDouble() * quad.height + quad.y;

                var rasterPos = CameraController.GetLogicalRasterPos(new Vector3(randX, 0, randZ));
                generatedResources.Add((resource, rasterPos));
            }

            await AnimationService.RegisterAnimation(ResourceAnimation.AnimateResourceIncomeAsync(generatedResources));
        }
    }
}
