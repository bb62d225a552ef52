/*
 * Maps model game state into view objects: a whole view state built with the previous one at hand,
 * single card and cell views, the outcome cards for an event with their related story elements,
 * and the visible story characters. Several calls take an optional set of image file paths.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel
{
    public interface IViewMappingService
    {
        ViewState GetViewState(GameState gameState, ViewState oldViewState);

        (IReadOnlyList<CardView> cards, IReadOnlyList<IReadOnlyList<VisibleStoryElementView>> relatedCards) GetAsOutcomeCards(GameState gameState, Event @event, HashSet<string> imageFilePaths = null);
        CardView GetCardView(Card card, GameState gameState, HashSet<string> imageFilePaths = null);
        CellView GetCellView(GameState gameState, HashSet<string> imageFilePaths, BoardPos boardPos);
        IReadOnlyList<VisibleStoryElementView> GetStoryCharacters(GameState state);
    }
}
