/*
 * Shows a floating text marker with an icon and a sound for a duration or randomness concept,
 * either over a board token or over an active condition card. Token markers are anchored at the
 * token's centre in 3D world space, after the camera is brought to face it. Condition markers are
 * anchored at the card's centre in 2D logical raster space with no camera move. Both take their
 * sprite and sound from the concept through two switches that throw on any other concept.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using UnityEngine;

internal class FloatingMarkerChangeHandler : ChangeHandler
{
    private readonly IAudioService AudioService;
    private readonly IViewParameters ViewParameters;
    private readonly IBoardController BoardController;
    private readonly ICameraController CameraController;
    private readonly IImageCache ImageCache;
    private readonly GameControl GameControl;
    private readonly GlobalConditionsControl GlobalConditionsControl;

    public FloatingMarkerChangeHandler(
        IAudioService audioService,
        IViewParameters viewParameters,
        IAnimationService animationService,
        IBoardController boardController,
        ICameraController cameraController,
        IImageCache imageCache,
        GameControl gameControl,
        GlobalConditionsControl globalConditionsControl)
        : base(animationService)
    {
        this.AudioService = audioService;
        this.ViewParameters = viewParameters;
        this.BoardController = boardController;
        this.CameraController = cameraController;
        this.ImageCache = imageCache;
        this.GameControl = gameControl;
        this.GlobalConditionsControl = globalConditionsControl;

        this.HandledTypes = new[]
        {
            typeof(TokenFloatingMarkerViewStateChange),
            typeof(ActiveConditionFloatingMarkerViewStateChange),
        }.ToImmutableArray();
    }

    public override async Task Handle(IViewStateChange change)
    {
        if (change is TokenFloatingMarkerViewStateChange tokenChange)
        {
            // The token's footprint is a rectangle on the board's X-Z plane.
            var q = this.BoardController.GetTokenXZQuad(tokenChange.BoardPosition, tokenChange.TokenID);
            // The rectangle's x and y map to world X and Z at height 0; a quad at (2, 4) of size 1
            // by 1 gives (2.5, 0, 4.5).
            var tokenCentreWorldPoint = new Vector3(q.x + q.width / 2, 0, q.y + q.height / 2);

            // move board into scene
            await this.CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(tokenCentreWorldPoint);
            // The sound is looked up after the camera move has been awaited, so an unknown concept
            // throws only once the camera has already moved.
            this.AudioService.PlayEffect(GetAudioClipNameForConcept(tokenChange.Concept));
            // The token branch passes 70, false, a zero 2D point and the world point, while the
            // condition branch passes 140, true, a 2D point and a zero world point.
            await this.AnimationService.RegisterAnimation(this.GameControl.AnimateFloatingMarkerAsync(
                tokenChange.Text,
                this.GetSpriteForFloatingMarker(tokenChange.Concept),
                70,
                false,
                Vector2.zero,
                tokenCentreWorldPoint));
        }
        else if (change is ActiveConditionFloatingMarkerViewStateChange conditionChange)
        {
            // The card's raster position is turned into its centre by adding half the card size
            // from the view parameters.
            var conditionExtents = this.GlobalConditionsControl.GetCardPositionLogicalRaster(conditionChange.CardID);
            // With a card position of (300, 200) and a card size of (100, 140), the centre is
            // (350, 270).
            var center = new Vector2(
                conditionExtents.x + this.ViewParameters.CardSize.x / 2,
                conditionExtents.y + this.ViewParameters.CardSize.y / 2);

            // Condition cards are not on the board, so no camera move precedes the sound.
            this.AudioService.PlayEffect(GetAudioClipNameForConcept(conditionChange.Concept));

            await this.AnimationService.RegisterAnimation(this.GameControl.AnimateFloatingMarkerAsync(
                conditionChange.Text,
                this.GetSpriteForFloatingMarker(conditionChange.Concept),
                140,
                true,
                center,
                Vector3.zero));
        }
    }

    /// <summary>
    /// The sprite is resolved while the arguments are evaluated, so an unknown concept throws
    /// before AnimateFloatingMarkerAsync is called and nothing is registered.
    /// </summary>
    private Sprite GetSpriteForFloatingMarker(FloatingMarkerConcept concept) => concept switch
    {
        FloatingMarkerConcept.Duration => this.ImageCache.GetSprite("resource:RawIcons/duration"),
        FloatingMarkerConcept.Randomness => this.ImageCache.GetSprite("resource:RawIcons/rolling-dices"),
        _ => throw new InvalidOperationException($"Unknown marker concept: {concept}"),
    };

    /// <summary>
    /// Covers the same two concepts as the sprite switch; a new concept needs an entry in both, or
    /// whichever switch lacks it throws.
    /// </summary>
    private string GetAudioClipNameForConcept(FloatingMarkerConcept concept) => concept switch
    {
        FloatingMarkerConcept.Duration => "Audio/Effects/in_n_turns",
        FloatingMarkerConcept.Randomness => "Audio/Effects/dice_roll",
        _ => throw new InvalidOperationException($"Unknown marker concept: {concept}"),
    };
}
