/*
 * Animates a card leaving the hand after a discard. A played card reuses the hand's played-card
 * animation with no sound. Any other card plays the discard sound and the discard animation. The
 * task returned by RegisterAnimation is passed back rather than awaited.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System.Threading.Tasks;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

internal class CardDiscardedChangeHandler : ChangeHandler<CardDiscardedStateChange>
{
    private readonly IAudioService AudioService;

    private readonly HandControl HandControl;

    public CardDiscardedChangeHandler(
        IAnimationService animationService,
        IAudioService audioService,
        HandControl handControl)
        : base(animationService)
    {
        this.AudioService = audioService;

        this.HandControl = handControl;
    }

    public override Task Handle(CardDiscardedStateChange stateChange)
    {
        // The discard sound is played only in the unplayed branch.
        if (stateChange.CardWasPlayed)
        {
            var animateRemoval = this.HandControl.AnimateCardPlayed(stateChange.Card.CardID);
            return this.AnimationService.RegisterAnimation(animateRemoval);
        }
        else
        {
            this.AudioService.PlayEffect("Audio/Effects/card_discarded");

            var animateDraft = this.HandControl.AnimateCardDiscarded(stateChange.Card.CardID);
            return this.AnimationService.RegisterAnimation(animateDraft);
        }
    }
}
