/*
 * Animates a card moving from the hand onto the board for three played kinds: tokens, locations
 * and player local conditions. Each branch starts the hand's played-card animation and the
 * matching board animation at the change's TargetPos, passing its PostPlayTargetView. The two run
 * concurrently, are registered as one combined animation, and that task is awaited before Handle
 * returns.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

internal class CardPlayedChangesHandler : ChangeHandler
{
    private readonly IBoardController BoardController;
    private readonly HandControl HandControl;

    public CardPlayedChangesHandler(
        IAnimationService animationService,
        IBoardController boardController,
        HandControl handControl)
        : base(animationService)
    {
        this.BoardController = boardController;
        this.HandControl = handControl;

        // These exact types are dispatched here by the handler service; if another handler also
        // lists one of them, the service constructor throws.
        this.HandledTypes = new[]
        {
            typeof(TokenPlayedStateChange),
            typeof(LocationPlayedStateChange),
            typeof(PlayerLocalConditionPlayedStateChange),
        }.ToImmutableArray();
    }

    public override async Task Handle(IViewStateChange change)
    {
        // NB. CARD TO BOARD...

        if (change is TokenPlayedStateChange tokenPlayed)
        {
            // Both tasks are created before anything is awaited, so the card leaves the hand while
            // the board animation plays; the combined task ends when the slower one does.
            var animation1 = this.HandControl.AnimateCardPlayed(tokenPlayed.CardID);
            var animation2 = this.BoardController.AnimateTokenBeingPlayedAsync(
            tokenPlayed.TargetPos, tokenPlayed.PostPlayTargetView);
            await this.AnimationService.RegisterAnimation(Task.WhenAll(animation1, animation2));
        }
        else if (change is LocationPlayedStateChange locationPlayed)
        {
            var animation1 = this.HandControl.AnimateCardPlayed(locationPlayed.CardID);
            // Same pairing as the token branch, using the board's location animation.
            var animation2 = this.BoardController.AnimateLocationBeingPlayedAsync(
            locationPlayed.TargetPos, locationPlayed.PostPlayTargetView);
            await this.AnimationService.RegisterAnimation(Task.WhenAll(animation1, animation2));
        }
        else if (change is PlayerLocalConditionPlayedStateChange playerConditionPlayed)
        {
            var animation1 = this.HandControl.AnimateCardPlayed(playerConditionPlayed.CardID);
            // Same pairing again, using the board's condition animation at the target cell.
            var animation2 = this.BoardController.AnimateConditionBeingPlayedAsync(
            playerConditionPlayed.TargetPos, playerConditionPlayed.PostPlayTargetView);

            await this.AnimationService.RegisterAnimation(Task.WhenAll(animation1, animation2));
        }
    }
}
