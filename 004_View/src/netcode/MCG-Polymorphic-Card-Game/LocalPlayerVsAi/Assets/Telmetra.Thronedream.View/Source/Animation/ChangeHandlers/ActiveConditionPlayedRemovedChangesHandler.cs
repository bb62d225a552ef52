/*
 * Animates an active condition card entering or leaving the global conditions area. One handler
 * serves both the played and the discarded change types and plays the same sound for either before
 * branching on the concrete type. A player card's hand-out animation and its arrival in the area
 * run together, starting from where it sat in the hand. A card whose IsPlayer is false uses the
 * threat-side add animation alone, and a discarded condition animates only its removal from the
 * area.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

internal class ActiveConditionPlayedRemovedChangesHandler : ChangeHandler
{
    private readonly IAudioService AudioService;
    private readonly HandControl HandControl;
    private readonly GlobalConditionsControl GlobalConditionsControl;

    public ActiveConditionPlayedRemovedChangesHandler(
    IAnimationService animationService,
        IAudioService audioService,
        HandControl handControl,
        GlobalConditionsControl globalConditionsControl)
        : base(animationService)
    {
        this.AudioService = audioService;
        this.HandControl = handControl;
        this.GlobalConditionsControl = globalConditionsControl;

        this.HandledTypes = new[]
        {
            typeof(ActiveConditionPlayedStateChange),
            typeof(ActiveConditionDiscardedStateChange),
        }.ToImmutableArray();
    }

    public override async Task Handle(IViewStateChange change)
    {
        this.AudioService.PlayEffect("Audio/Effects/card_to_active_conditions");

        if (change is ActiveConditionPlayedStateChange condturePlayed)
        {
            // NB. CARD TO CONDITIONS...

            if (condturePlayed.Card.IsPlayer)
            {
                // The hand position is read before AnimateCardPlayed starts, so the area animation
                // begins from the card's spot in the hand.
                var cardPos = this.HandControl.GetCardPositionRaster(condturePlayed.Card.CardID);

                var animation1 = this.HandControl.AnimateCardPlayed(condturePlayed.Card.CardID, true);
                var animation2 = this.GlobalConditionsControl.AnimateCardAddedPlayer(condturePlayed.Card, cardPos);

                // Both animations are already running; they are registered as one combined task
                // that completes when the slower of the two finishes.
                await this.AnimationService.RegisterAnimation(Task.WhenAll(animation1, animation2));
            }
            else
            {
                // Without the player flag there is no hand card to animate, so only the global
                // conditions control is involved.
                await this.AnimationService.RegisterAnimation(this.GlobalConditionsControl.AnimateCardAddedThreat(
                    condturePlayed.Card));
            }
        }
        else if (change is ActiveConditionDiscardedStateChange conditionRemoved)
        {
            // NB. CONDITIONS TO GRAVEYARD...

            await this.AnimationService.RegisterAnimation(this.GlobalConditionsControl.AnimateCardRemoved(
                conditionRemoved.Card.CardID));
        }
    }
}
