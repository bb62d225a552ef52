/*
 * Animates cards becoming exerted or unexerted. Each of the four exerted change types maps to a
 * single animation, on the board controller or, for global conditions, on the global conditions
 * control. The unexert change carries lists of locations, conditions, global conditions and
 * tokens, and all of their animations run concurrently. Every branch awaits its registered
 * animation and returns, so a change triggers at most one branch.
 */
namespace Telmetra.Thronedream.View.Animation.ChangeHandlers;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

internal class ExertUnexertChangesHandler : ChangeHandler
{
    private readonly IBoardController BoardController;

    private readonly GlobalConditionsControl GlobalConditionsControl;

    public ExertUnexertChangesHandler(
        IAnimationService animationService,
        IBoardController boardController,
        GlobalConditionsControl globalConditionsControl)
        : base(animationService)
    {
        this.BoardController = boardController;
        this.GlobalConditionsControl = globalConditionsControl;

        // Exerting is reported per card, while unexerting arrives as one batch change covering
        // every affected card.
        this.HandledTypes = new[]
        {
            typeof(TokenBecomesExertedStateChange),
            typeof(LocationBecomesExertedStateChange),
            typeof(ConditionBecomesExertedStateChange),
            typeof(GlobalConditionBecomesExertedStateChange),
            typeof(CardsBecomeUnexertedViewStateChange),
        }.ToImmutableArray();
    }

    public override async Task Handle(IViewStateChange change)
    {
        if (change is TokenBecomesExertedStateChange tokenExerted)
        {
            await this.AnimationService.RegisterAnimation(
                this.BoardController.AnimateTokenBeingExertedAsync(tokenExerted.BoardPosition, tokenExerted.TokenCardID));
            // Returning here keeps later type checks from running once a branch has handled the
            // change.
            return;
        }

        if (change is LocationBecomesExertedStateChange locationExerted)
        {
            await this.AnimationService.RegisterAnimation(
                this.BoardController.AnimateLocationBeingExertedAsync(locationExerted.BoardPosition));
            return;
        }

        if (change is ConditionBecomesExertedStateChange conditionExerted)
        {
            await this.AnimationService.RegisterAnimation(
                this.BoardController.AnimateConditionBeingExertedAsync(conditionExerted.BoardPosition));
            return;
        }

        if (change is GlobalConditionBecomesExertedStateChange globalConditionExerted)
        {
            await this.AnimationService.RegisterAnimation(this.GlobalConditionsControl.AnimateCardBeingExertedAsync(
                globalConditionExerted.CardID));
            return;
        }

        if (change is CardsBecomeUnexertedViewStateChange unexert)
        {
            // Collects every unexert animation so they can be awaited as one.
            var animations = new List<Task>();

            // AddRange enumerates each Select at once, so every animation starts here, in the
            // order locations, conditions, global conditions, then tokens.
            animations.AddRange(unexert.Locations.Select(l => this.BoardController.AnimateLocationBeingUnExertedAsync(l)));
            animations.AddRange(unexert.Conditions.Select(c => this.BoardController.AnimateConditionBeingUnExertedAsync(c)));
            animations.AddRange(
                unexert.GlobalConditions.Select(c => this.GlobalConditionsControl.AnimateCardBeingUnExertedAsync(c)));
            // Each token entry is a pair whose first and second items are passed, in that order,
            // as the two arguments of the token animation.
            animations.AddRange(unexert.Tokens.Select(t => this.BoardController.AnimateTokenBeingUnExertedAsync(t.Item1, t.Item2)));

            // With all four lists empty, WhenAll returns an already completed task, so the
            // registered animation ends at once.
            await this.AnimationService.RegisterAnimation(Task.WhenAll(animations));
            return;
        }
    }
}
