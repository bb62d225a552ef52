/*
 * Plays the feedback for a unit taking damage or being healed. The camera is brought to the unit's
 * board position, a sound effect plays, and the token gets a colored pulse and a particle burst at
 * the same time.
 */
using System.Threading.Tasks;
using UnityEngine;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class UnitModifyDamageChangeHandler : ChangeHandler<UnitModifyDamageViewStateChange>
    {
        private readonly IAudioService AudioService;
        private readonly IBoardController BoardController;
        private readonly ICameraController CameraController;

        public UnitModifyDamageChangeHandler(IAnimationService animationService, IAudioService audioService, IBoardController boardController, ICameraController cameraController) : base(animationService)
        {
            this.AudioService = audioService;
            this.BoardController = boardController;
            this.CameraController = cameraController;
        }

        public override Task Handle(UnitModifyDamageViewStateChange change)
        {
            // The whole sequence, camera move included, is wrapped in one task and registered, so
            // the animation service counts it as running from the camera move onward.
            return AnimationService.RegisterAnimation(Animation(change));
        }

        private async Task Animation(UnitModifyDamageViewStateChange change)
        {
            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(BoardController.GetWorldPoint(change.BoardPosition));
            
            if (change.IsDamage)
                AudioService.PlayEffect("Audio/Effects/unit_damaged");
            else AudioService.PlayEffect("Audio/Effects/unit_healed");

            // Red is used for damage and green for healing; the pulse uses the same color at half
            // alpha, while the burst gets it fully opaque along with the inverted IsDamage flag.
            var c = change.IsDamage ? Color.red : Color.green;
            var pulseTask = BoardController.AnimateTokenPulseHighlightAsync(change.BoardPosition, change.TokenCardID, new Color(c.r, c.g, c.b, 0.5f));
            var burstTask = BoardController.AnimateTokenConicalParticleBurstAsync(change.BoardPosition, change.TokenCardID, c, !change.IsDamage);

            await Task.WhenAll(pulseTask, burstTask);
        }
    }
}
