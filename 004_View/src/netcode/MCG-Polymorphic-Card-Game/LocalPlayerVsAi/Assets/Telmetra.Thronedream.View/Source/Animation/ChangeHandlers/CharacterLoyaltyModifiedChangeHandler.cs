/*
 * Shows a character's loyalty change on its board position. The camera is moved to that position
 * if needed, then a loyal or disloyal sound plays, then a pulse highlight and a conical particle
 * burst in the loyalty colour run together. Handle registers the whole sequence, camera move
 * included, as a single animation task and returns it without awaiting.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System.Threading.Tasks;
using Telmetra.Thronedream.StateChanges.Views;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Services;
using UnityEngine;

internal class CharacterLoyaltyModifiedChangeHandler : ChangeHandler<CharacterLoyaltyModifiedViewStateChange>
{
    private readonly IAudioService AudioService;
    private readonly IBoardController BoardController;
    private readonly ICameraController CameraController;

    public CharacterLoyaltyModifiedChangeHandler(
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

    public override Task Handle(CharacterLoyaltyModifiedViewStateChange change)
    {
        // The camera move is inside the registered task, so it counts toward this animation's
        // duration rather than running before registration.
        return this.AnimationService.RegisterAnimation(this.Animation(change));
    }

    private async Task Animation(CharacterLoyaltyModifiedViewStateChange change)
    {
        // move board into scene
        await this.CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(
            this.BoardController.GetWorldPoint(change.BoardPosition));

        // NB. If boardstate is cached, camera rotation happens immediately otherwise waits until graphics load

        if (change.IsPositive)
        {
            this.AudioService.PlayEffect("Audio/Effects/character_loyal");
        }
        else
        {
            this.AudioService.PlayEffect("Audio/Effects/character_disloyal");
        }

        // The pulse uses the loyalty colour at half alpha, while the burst below gets the colour
        // at its original alpha.
        var highlightColor = new Color(StyleConstants.LoyaltyColor.r, StyleConstants.LoyaltyColor.g, StyleConstants.LoyaltyColor.b, 0.5f);

        var animation1 = this.BoardController.AnimateTokenPulseHighlightAsync(change.BoardPosition, change.CardID, highlightColor);
        // IsPositive, the same flag that chose the sound, is passed as the burst's final argument.
        var animation2 = this.BoardController.AnimateTokenConicalParticleBurstAsync(
            change.BoardPosition,
            change.CardID,
            StyleConstants.LoyaltyColor,
            change.IsPositive);

        await Task.WhenAll(animation1, animation2);
    }
}
