/*
 * Shows damage to or repair of a location on its board cell. The camera is moved to the cell if
 * needed, then a damaged or repaired sound plays, then a cell pulse highlight and a conical
 * particle burst run together. Handle registers that whole sequence, camera move included, as a
 * single animation task and returns it without awaiting.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using UnityEngine;

internal class LocationModifyDamageChangeHandler : ChangeHandler<LocationModifyDamageViewStateChange>
{
    private readonly IAudioService AudioService;
    private readonly IBoardController BoardController;
    private readonly ICameraController CameraController;

    public LocationModifyDamageChangeHandler(
        IAnimationService animationService,
        IAudioService audioService,
        IBoardController boardController,
        ICameraController cameraController)
        : base(animationService)
    {
        this.AudioService = audioService;
        this.BoardController = boardController;
        this.CameraController = cameraController;
    }

    public override Task Handle(LocationModifyDamageViewStateChange change)
    {
        // Wrapping the camera move in the registered task makes it part of this animation's
        // duration.
        return this.AnimationService.RegisterAnimation(this.Animation(change));
    }

    private async Task Animation(LocationModifyDamageViewStateChange change)
    {
        // move board into scene
        await this.CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(
            this.BoardController.GetWorldPoint(change.BoardPosition));

        // NB. If boardstate is cached, camera rotation happens immediately otherwise waits until graphics load

        if (change.IsDamage)
        {
            this.AudioService.PlayEffect("Audio/Effects/location_damaged");
        }
        else
        {
            this.AudioService.PlayEffect("Audio/Effects/location_repaired");
        }

        // Red marks damage and green marks repair; the pulse gets a half-alpha copy and the burst
        // keeps the colour at its original alpha.
        var highlightColor = change.IsDamage ? Color.red : Color.green;
        var highlightColorWithAlpha = new Color(highlightColor.r, highlightColor.g, highlightColor.b, 0.5f);

        var animation1 = this.BoardController.AnimateCellPulseHighlightAsync(change.BoardPosition, highlightColorWithAlpha);

        // The final flag is true for a repair and false for damage, the opposite of IsDamage.
        var animation2 = this.BoardController.AnimateCellConicalParticleBurstAsync(
            change.BoardPosition,
            highlightColor,
            !change.IsDamage);

        await Task.WhenAll(animation1, animation2);
    }
}
