/*
 * Plays the to-hand sound, then animates a drafted card into the hand from its slot in the draft
 * window and awaits the registered animation.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System.Threading.Tasks;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using UnityEngine;

internal class CardDraftedChangeHandler : ChangeHandler<CardDraftedStateChange>
{
    private readonly IAudioService AudioService;

    private readonly DraftWindowControl DraftWindowControl;
    private readonly HandControl HandControl;

    public CardDraftedChangeHandler(
        IAnimationService animationService,
        IAudioService audioService,
        DraftWindowControl draftWindowControl,
        HandControl handControl)
        : base(animationService)
    {
        this.AudioService = audioService;

        this.DraftWindowControl = draftWindowControl;
        this.HandControl = handControl;
    }

    public override async Task Handle(CardDraftedStateChange stateChange)
    {
        this.AudioService.PlayEffect("Audio/Effects/card_to_hand");

        // A DraftPosition of -1 has no slot, so the card starts at the centre of the screen in
        // pixels, (960, 540) on a 1920 by 1080 screen; any other value asks the draft window for
        // that slot's location.
        var fromPos = stateChange.DraftPosition == -1
            ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)
            : this.DraftWindowControl.GetCardLocation(stateChange.DraftPosition);

        await this.AnimationService.RegisterAnimation(
            this.HandControl.AnimateCardAdded(stateChange.Card, fromPos));
    }
}
