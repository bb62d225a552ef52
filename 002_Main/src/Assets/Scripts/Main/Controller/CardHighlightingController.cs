/*
 * Highlights the cards related to whatever card the player hovers, across board cells, hand,
 * active conditions, the draft window and the combat window, and clears them once nothing is
 * hovered. The constructor subscribes to the hover service's two change events, and each calls
 * Update without forcing. Update copies the hovered card and hovered link into fields and
 * schedules delayed callbacks that first check the hover has not moved on, then clear and repaint.
 * When neither is hovered, a coroutine waits and clears once no animation is running.
 * ClearAllHighlights is shared by all three paths, so each repaint starts from a blank slate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

using UnityEngine;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;


namespace Telmetra.Thronedream.Main.Controller
{
    class CardHighlightingController
    {

        /// <summary>
        /// Base colour, parsed in the static constructor; the two colours below are derived from
        /// it.
        /// </summary>
        static readonly Color HighlightColor;
        static readonly Color HighlightColorWithAlpha;
        static readonly Color HighlightColorBrighter;

        readonly IViewParameters ViewParameters;
        readonly IGameStateReadOnlyContainer GameStateContainer;
        readonly IRelatedCardsIdentifier RelatedCardsIdentifier;
        readonly IViewService ViewService;
        readonly IDraftWindowControl DraftWindowControl;
        readonly ICoroutineService CoroutineService;
        readonly IAnimationService AnimationService;
        readonly HoveredCardService HoveredCardService;
        readonly CombatWindowControl CombatWindowControl;

        /// <summary>
        /// Last hover state seen by Update, compared with the service to skip redundant updates and
        /// read by delayed callbacks to detect that the hover moved on.
        /// </summary>
        Card HoveredCardLink;
        Card HoveredCard;

        static CardHighlightingController()
        {
            // Must run before the next two lines, which read the parsed channels.
            ColorUtility.TryParseHtmlString("#FFDFAF", out HighlightColor);
            // Same hue at 15% opacity, used for overlays on hand, active-condition, draft and
            // combat cards.
            HighlightColorWithAlpha = new Color(HighlightColor.r, HighlightColor.g, HighlightColor.b, 0.15f);
            // Each colour channel is raised by 0.5 with no clamping, so a channel of 0.6 becomes
            // 1.1; this colour is only used for board cell materials.
            HighlightColorBrighter = new Color(HighlightColor.r + 0.5f, HighlightColor.g + 0.5f, HighlightColor.b + 0.5f, HighlightColor.a);
        }


        public CardHighlightingController(IViewParameters viewParameters, IGameStateReadOnlyContainer gameStateContainer, IRelatedCardsIdentifier relatedCardsIdentifier, IViewService viewService, IDraftWindowControl draftWindowControl, ICoroutineService coroutineService, IAnimationService animationService, HoveredCardService hoveredCardService, CombatWindowControl combatWindowControl)
        {
            ViewParameters = viewParameters ?? throw new ArgumentNullException(nameof(viewParameters));
            GameStateContainer = gameStateContainer ?? throw new ArgumentNullException(nameof(gameStateContainer));
            RelatedCardsIdentifier = relatedCardsIdentifier ?? throw new ArgumentNullException(nameof(relatedCardsIdentifier));
            ViewService = viewService ?? throw new ArgumentNullException(nameof(viewService));
            DraftWindowControl = draftWindowControl ?? throw new ArgumentNullException(nameof(draftWindowControl));
            CoroutineService = coroutineService ?? throw new ArgumentNullException(nameof(coroutineService));
            AnimationService = animationService ?? throw new ArgumentNullException(nameof(animationService));
            HoveredCardService = hoveredCardService ?? throw new ArgumentNullException(nameof(hoveredCardService));
            CombatWindowControl = combatWindowControl ?? throw new ArgumentNullException(nameof(combatWindowControl));

            // Both handlers ignore the event argument and pass false, so an event that leaves both
            // hover values unchanged triggers no work.
            hoveredCardService.HoveredCardChanged += (c) => Update(false);
            hoveredCardService.HoveredCardLinkChanged += (c) => Update(false);
        }


        /// <summary>
        /// Defaults to forcing, so a call with no argument repaints even when the hover has not
        /// changed.
        /// </summary>
        public void Update(bool forceUpdate = true)
        {
            // With forcing off, nothing happens unless the hovered card or the hovered link
            // differs from the last stored value.
            if (!forceUpdate && HoveredCardService.HoveredCard == HoveredCard && HoveredCardService.HoveredCardLink == HoveredCardLink) return;

            HoveredCard = HoveredCardService.HoveredCard;
            HoveredCardLink = HoveredCardService.HoveredCardLink;


            if (HoveredCard != null)
            {
                // A local copy is captured by the lambda because the field may change before the
                // delay ends.
                Card hoveredCard = HoveredCard;
                CoroutineService.DelayedCall(ViewParameters.HoverReaction_Delay, () =>
                {
                    // If the hover changed during the delay, this callback does nothing and the
                    // newer Update's callback handles it.
                    if (hoveredCard != HoveredCard) return;

                    ClearAllHighlights();


                    // After the check above, HoveredCard is the same card that started this
                    // callback.
                    ImmutableArray<Card> relatedCards = RelatedCardsIdentifier.GetCardsRelatedTo(GameStateContainer.GameState, HoveredCard);

                    foreach (Card card in relatedCards)
                    {
                        // Board cards are highlighted on their cell's material, chosen by card
                        // type: location, local condition, or a token identified by its ID.
                        if (card.Zone == CardZone.BOARD)
                        {
                            if (card.CardType == CardType.Location)
                                ViewService.UpdateCellLocationMaterialColor(card.BoardPosition, HighlightColorBrighter);
                            else if (card.CardType == CardType.LocalCondition)
                                ViewService.UpdateCellConditionMaterialColor(card.BoardPosition, HighlightColorBrighter);
                            else
                                ViewService.UpdateCellTokenMaterialColor(card.BoardPosition, card.ID, HighlightColorBrighter);
                        }
                        else if (card.Zone == CardZone.HAND)
                        {
                            // A card whose non-negative DependencyID equals the hovered card's ID
                            // gets the dependency style instead of the image overlay.
                            if (card.DependencyID >= 0 && card.DependencyID == HoveredCard.ID)
                                ViewService.HighlightCardInHandDependency(card.ID, HighlightColorWithAlpha);
                            else
                                ViewService.HighlightCardInHandImageOverlay(card.ID, HighlightColorWithAlpha);
                        }
                        else if (card.Zone == CardZone.ACTIVE_CONDITIONS)
                        {
                            if (card.DependencyID >= 0 && card.DependencyID == HoveredCard.ID)
                                ViewService.HighlightCardInActiveConditionsDependency(card.ID, HighlightColorWithAlpha);
                            else
                                ViewService.HighlightCardInActiveConditionsImageOverlay(card.ID, HighlightColorWithAlpha);
                        }
                        else if (card.Zone == CardZone.DRAFT)
                        {
                            // Draft window slots are addressed by index, so the card's position in
                            // DraftedCards is searched for; the break stops after the first match.
                            ImmutableList<Card> draftedCards = GameStateContainer.GameState.DraftedCards;
                            for (int i = 0; i < draftedCards.Count; i++)
                            {
                                Card draftedCard = draftedCards[i];
                                if (draftedCard != card) continue;

                                if (draftedCard.DependencyID >= 0 && draftedCard.DependencyID == HoveredCard.ID)
                                    DraftWindowControl.UpdateDependecyBorderColor(i, HighlightColorWithAlpha);
                                else
                                    DraftWindowControl.UpdateCardImageOverlayHighlight(i, HighlightColorWithAlpha);
                                break;
                            }
                        }

                        // Every related card is also passed to the combat window, whatever its
                        // zone.
                        if (card.DependencyID >= 0 && card.DependencyID == HoveredCard.ID)
                            CombatWindowControl.HighlightDependencyLink(card.ID, HighlightColorWithAlpha);
                        else
                            CombatWindowControl.UpdateCardImageOverlayHighlight(card.ID, HighlightColorWithAlpha);
                    }
                });

            }
            // Both blocks can schedule callbacks when a card and a link are hovered together; each
            // callback clears all highlights first, so the one that runs later is the one left
            // visible.
            if (HoveredCardLink != null)
            {
                Card hoveredCardLink = HoveredCardLink;
                CoroutineService.DelayedCall(ViewParameters.HoverReaction_Delay, () =>
                {
                    if (hoveredCardLink != HoveredCardLink) return;

                    ClearAllHighlights();

                    if (hoveredCardLink.Zone == CardZone.BOARD)
                    {
                        if (hoveredCardLink.CardType == CardType.Location)
                            ViewService.UpdateCellLocationMaterialColor(hoveredCardLink.BoardPosition, HighlightColorBrighter);
                        else if (hoveredCardLink.CardType == CardType.LocalCondition)
                            ViewService.UpdateCellConditionMaterialColor(hoveredCardLink.BoardPosition, HighlightColorBrighter);
                        else
                            ViewService.UpdateCellTokenMaterialColor(hoveredCardLink.BoardPosition, hoveredCardLink.ID, HighlightColorBrighter);
                    }
                    else if (hoveredCardLink.Zone == CardZone.HAND)
                    {
                        // A hovered link highlights only the linked card itself, never its related
                        // cards, and uses no dependency styling.
                        ViewService.HighlightCardInHandImageOverlay(hoveredCardLink.ID, HighlightColorWithAlpha);
                    }
                    else if (hoveredCardLink.Zone == CardZone.ACTIVE_CONDITIONS)
                    {
                        ViewService.HighlightCardInActiveConditionsImageOverlay(hoveredCardLink.ID, HighlightColorWithAlpha);
                    }
                    else if (hoveredCardLink.Zone == CardZone.DRAFT)
                    {
                        ImmutableList<Card> draftedCards = GameStateContainer.GameState.DraftedCards;
                        // Unlike the related-cards loop this has no break, so every matching slot
                        // is highlighted.
                        for (int i = 0; i < draftedCards.Count; i++)
                            if (draftedCards[i] == hoveredCardLink)
                                DraftWindowControl.UpdateCardImageOverlayHighlight(i, HighlightColorWithAlpha);
                    }

                    CombatWindowControl.UpdateCardImageOverlayHighlight(hoveredCardLink.ID, HighlightColorWithAlpha);
                });
            }
            // Clearing is deferred rather than immediate, so briefly moving between cards does not
            // flash the highlights off.
            if (HoveredCard == null && HoveredCardLink == null)
            {
                // A new coroutine starts on each such update; each one exits once it clears or
                // sees a hover again.
                CoroutineService.RunCoroutine(HandleDelayedClear());
            }
        }


        /// <summary>
        /// Waits one hover delay per pass and stops early if a card or link is hovered again;
        /// otherwise it clears only when no animation is running, retrying on the next pass while
        /// one is.
        /// </summary>
        IEnumerator HandleDelayedClear()
        {
            while (true)
            {
                yield return new WaitForSeconds(ViewParameters.HoverReaction_Delay);
                if (HoveredCard != null || HoveredCardLink != null) break;

                if (!AnimationService.IsAnimating)
                {
                    ClearAllHighlights();
                    break;
                }
            }
        }

        /// <summary>
        /// Resets every highlight this controller can set: cell materials, hand and
        /// active-condition overlays and dependency styles, draft slots and the combat window.
        /// </summary>
        void ClearAllHighlights()
        {
            ViewService.ResetCellMaterialColors();
            ViewService.ClearHandImageOverlayHighlights();
            ViewService.ClearHandDependencyHighlights();
            ViewService.ClearActiveConditionsImageOverlayHighlights();
            ViewService.ClearActiveConditionsDependencyHighlights();

            // Iterates over the current DraftedCards count, resetting both the overlay and the
            // dependency border of each slot.
            for (int i = 0; i < GameStateContainer.GameState.DraftedCards.Count; i++)
            {
                DraftWindowControl.ClearCardImageOverlayHighlight(i);
                DraftWindowControl.ResetDependencyBorderColor(i);
            }

            CombatWindowControl.ClearHandImageOverlayHighlights();
            CombatWindowControl.ClearDependencyLinkHighlights();
        }
    }
}
