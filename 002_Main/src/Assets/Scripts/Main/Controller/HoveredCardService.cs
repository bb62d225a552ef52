/*
 * Tracks which card the pointer is over by subscribing, in its constructor, to mouse enter and
 * exit events from the view service and the draft window control. Story-element links fill
 * HoveredCardLink, while hand, active-condition, board, threat, combat-window and draft cards all
 * share HoveredCard. Each change is raised through the matching event. Card ids are resolved to
 * Card objects through the card service against the GameState held in the container, which must be
 * set before a hover can resolve.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;

namespace Telmetra.Thronedream.Main.Controller
{
    internal class HoveredCardService
    {
        public HoveredCardService(
            IViewService viewService,
            IGameStateReadOnlyContainer gameStateContainer,
            ICardService cardService,
            IDraftWindowControl draftWindowControl)
        {
            viewService.OnCardStoryElementMouseEntered += (c) =>
            {
                // With no game state, the enter is ignored: HoveredCardLink keeps its previous
                // value and no event fires.
                if (gameStateContainer.GameState == null) return;
                HoveredCardLink = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardLinkChanged?.Invoke(HoveredCardLink);
            };

            viewService.OnCardStoryElementMouseExited += (c) =>
            {
                // Exit clears the slot even when no game state exists, so listeners always get
                // null after leaving.
                HoveredCardLink = null;
                HoveredCardLinkChanged?.Invoke(null);
            };

            // Every non-link surface writes the same HoveredCard slot, so a new enter overwrites
            // the last card, and an exit from any surface clears it regardless of which card was
            // left.
            viewService.OnHandCardMouseEnter += (c) =>
            {
                if (gameStateContainer.GameState == null) return;
                HoveredCard = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardChanged?.Invoke(HoveredCard);
            };

            viewService.OnHandCardMouseExit += (c) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };


            viewService.OnActiveConditionsCardMouseEnter += (c) =>
            {
                if (gameStateContainer.GameState == null) return;
                HoveredCard = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardChanged?.Invoke(HoveredCard);
            };

            viewService.OnActiveConditionsCardMouseExit += (c) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };

            viewService.OnBoardCardMouseEnter += (c) =>
            {
                if (gameStateContainer.GameState == null) return;
                HoveredCard = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardChanged?.Invoke(HoveredCard);
            };

            viewService.OnBoardCardMouseExit += (c) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };

            viewService.OnThreatCardPlayedMouseEnter += (c) =>
            {
                if (gameStateContainer.GameState == null) return;
                HoveredCard = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardChanged?.Invoke(HoveredCard);
            };

            viewService.OnThreatCardPlayedMouseExit += (c) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };

            viewService.OnCombatWindowCardMouseEnter += (c) =>
            {
                if (gameStateContainer.GameState == null) return;
                HoveredCard = cardService.GetCard(gameStateContainer.GameState, c.CardID);
                HoveredCardChanged?.Invoke(HoveredCard);
            };

            viewService.OnCombatWindowCardMouseExit += (c) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };

            // Draft cards are taken by position from GameState.DraftedCards rather than looked up
            // by id through the card service.
            draftWindowControl.CardMouseEnterByIndex += (index) =>
            {
                if (gameStateContainer.GameState == null
                || gameStateContainer.GameState.DraftedCards == null) return;

                var draftedCards = gameStateContainer.GameState.DraftedCards;
                // For example, with 3 drafted cards, index 3 or -1 is ignored and HoveredCard
                // keeps its previous value.
                if (index < 0 || index >= draftedCards.Count) return;

                HoveredCard = draftedCards[index];
                HoveredCardChanged?.Invoke(HoveredCard);
            };
            draftWindowControl.CardMouseExitByIndex += (index) =>
            {
                HoveredCard = null;
                HoveredCardChanged?.Invoke(null);
            };
        }

        /// <summary>
        /// Handlers receive the new card, or null when the pointer leaves.
        /// </summary>
        public event System.Action<Card> HoveredCardLinkChanged;
        public event System.Action<Card> HoveredCardChanged;

        public Card HoveredCardLink { get; private set; }
        public Card HoveredCard { get; private set; }
    }
}
