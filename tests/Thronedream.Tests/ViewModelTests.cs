/*
 * Checks the mapping from game state to view state without any scene: a game is started from a
 * seed, played to its first player action phase, and mapped by the view-mapping and
 * state-change-mapping services from the same provider. The first test compares hand, board
 * locations, resources and act number with their view counterparts; the second plays one unit or
 * character card and checks which of its state changes yield a view change.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.ViewModel;
using Xunit;

namespace Thronedream.Tests;

public class ViewModelTests
{
    /// <summary>
    /// The provider is returned too, because the mapping services under test must come from the
    /// provider the game was built with.
    /// </summary>
    static async Task<(IServiceProvider, PlayThrough, GameState)> FirstActionPhase(int seed)
    {
        var provider = ModelProvider.Build();
        var play = new PlayThrough(provider);
        var state = await play.Game.StartNewGameAsync(seed, 2, false, null, NarrativeLevel.Full);
        state = await play.PlayUntil(state, s => s.Step == GameStep.PlayerActionPhase);
        return (provider, play, state);
    }

    [Fact]
    public async Task AStartedGameIsMappedToWhatTheViewShows()
    {
        var (provider, _, state) = await FirstActionPhase(5);

        var view = provider.GetRequiredService<IViewMappingService>().GetViewState(state, null);

        Assert.Equal(state.Hand, view.HandView.Select(c => c.CardID));
        // Cells whose LocationCardID is -1 hold no location and are skipped; every other cell must
        // map to a view location with the same card ID.
        var locations = (from row in Enumerable.Range(0, state.Board.Rows)
                         from column in Enumerable.Range(0, state.Board.Columns)
                         let id = state.Board[row, column].LocationCardID
                         where id != -1
                         select (row, column, id)).ToList();
        Assert.NotEmpty(locations);
        Assert.All(locations, l => Assert.Equal(l.id, view.BoardView[l.row, l.column].Location.CardView.CardID));
        Assert.Equal((state.Resources.Gold, state.Resources.Supplies, state.Resources.Influence),
                     (view.MetricsView.Gold, view.MetricsView.Supplies, view.MetricsView.Influence));
        Assert.Equal(state.Act.NumAct, view.ActView.NumAct);
    }

    [Fact]
    public async Task APlayedCardsStateChangesAreMappedInOrder()
    {
        var (provider, play, state) = await FirstActionPhase(12);
        var mapping = provider.GetRequiredService<IStateChangeMappingService>();
        var viewState = provider.GetRequiredService<IViewMappingService>().GetViewState(state, null);
        // First hand card that is a unit or character and playable now; the two expected view
        // changes below depend on that.
        var unit = state.Hand.Select(id => state.CardList[id]).First(c => c.CardType is CardType.Unit or CardType.Character && play.Query.CanPlayCard(state, c));
        // Item2 flags whether the position can take the card, Item1 is the position itself.
        var position = play.Query.GetPlayablePositions(state, unit).First(p => p.Item2).Item1;
        // Starting from an empty change list leaves only this play's changes in
        // played.StateChanges.
        var played = await play.Game.ExecuteAsync(state.WithStateChanges([]), new PlayCardAction(unit.ID, position));

        var changes = played.StateChanges;
        var views = new List<string>();
        for (var i = 0; i < changes.Count; i++)
        {
            // Each change is mapped against the state before it, with the next change as
            // look-ahead or null for the last; changes without a view return null and are left
            // out.
            var view = mapping.MapStateChange(state, viewState, changes[i], i + 1 < changes.Count ? changes[i + 1] : null);
            if (view != null)
                views.Add(view.GetType().Name);
            // Advancing state only after mapping keeps each call's state matched to the change it
            // maps.
            state = changes[i].PostChangeState;
        }

        Assert.Equal(["TokenPlayedStateChange", "TokenBecomesExertedStateChange"], views);
        Assert.Equal(unit.ID, state.Board[position.Row, position.Column].ResidentCardIDs.Single());
    }
}
