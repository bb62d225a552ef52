/*
 * Drives the game through a scripted player as a user would, from login and the new-game menu
 * through drafting, placement, abilities, undo, combat, act changes and the epilogue. Each test
 * compares what the screen shows with the controller's current state type and the model's
 * GameState. Both are reached through the program's service provider, read from a private static
 * field of GameManager. Every wait polls a condition between short wait commands and fails with
 * the controller's state when it runs out of time. Some tests use a model-only PlayThrough to
 * reach a late point quickly and then hand that state to the controller.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Thronedream.Tests;

// A game played from the front menu under the player stand-in, as a user plays it; what the screen shows is checked
// against the controller's state and the model's game state as the program joins them.
[Collection("server")]
public class PlayTests : IDisposable
{
    /// <summary>
    /// The context that was current when this test instance was built, put back in Dispose so the
    /// next test starts under it.
    /// </summary>
    readonly SynchronizationContext Context = SynchronizationContext.Current;

    public PlayTests(ServerFixture server)
    {
        // Credits are reset on the shared server fixture before the player starts, so every test
        // begins from the same account state.
        server.SetCredits(0).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", ModelProvider.UserData);
        PlayerPrefs.SetInt("AllowSeedInput", 1);
        Assert.True(Player.Start());
        WaitUntil(() => Shown("login-button"));
        Run("click login-button");
        WaitUntil(() => Shown("new-game-button"));
    }

    public void Dispose()
    {
        Player.Quit();
        SynchronizationContext.SetSynchronizationContext(Context);
    }

    /// <summary>
    /// Reflection on a private static field; the null-forgiving operator means a renamed field
    /// fails here with a NullReferenceException.
    /// </summary>
    static IServiceProvider Services =>
        (IServiceProvider)typeof(GameManager).GetField("ServiceProvider", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    static IControllerService Controller => Services.GetRequiredService<IControllerService>();

    static GameState Game => Controller.GameState;

    /// <summary>
    /// The controller's private CurrentState reduced to its runtime type name, so tests compare
    /// plain strings; null when there is no current state.
    /// </summary>
    static string State => typeof(ControllerService).GetProperty("CurrentState", BindingFlags.NonPublic | BindingFlags.Instance)!
        .GetValue(Controller)?.GetType().Name;

    static bool Shown(string name) => Player.Shown().Any(e => e.name == name);

    static string Text(string name) => Player.Shown().OfType<TextElement>().First(e => e.name == name).text;

    /// <summary>
    /// Stops at the first command the player refuses, and the assertion message names that command.
    /// </summary>
    static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Assert.True(Player.Run(command), command);
    }

    /// <summary>
    /// The condition is checked before the clock, so one that already holds returns at once. The
    /// limit is checked only between waits, so a run can overshoot it by one wait.
    /// </summary>
    static void WaitUntil(Func<bool> condition, int seconds = 60)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "timed out; the controller is in " + State);
            Player.Run("wait 0.1");
        }
    }

    /// <summary>
    /// A state name alone is not enough: the controller can already be in the state while still
    /// processing an action. This also waits for the private IsProcessingGameAction flag to be
    /// anything but true.
    /// </summary>
    static void WaitForState(string state) => WaitUntil(() => State == state && !Controller.GetType().GetField("IsProcessingGameAction", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Controller).Equals(true));

    /// <summary>New game from the front menu: the enrichment toggle shown through the console, no enrichment.</summary>
    static void NewGame(int seed, string difficulty = "Initiate")
    {
        // The console setting is entered before the new-game menu is opened, and the seed,
        // difficulty and toggle are only set after that click.
        Run("key BackQuote", "set input-field Set UI_ShowEnrichmentToggle 1", "key Return", "key BackQuote", "click new-game-button");
        Run($"set seed-text-field {seed}", "set prompt-text-field A river kingdom under siege", $"set difficulty-dropdown {difficulty}",
            "set narrative-style-dropdown Full", "set enrichment-toggle false", "click start-button");
        // The default "Initiate" difficulty is the one the first test reads back as Difficulty 0.
        WaitForState("ShowIntroState");
    }

    static void ToDraft()
    {
        Run("click primary-action-button");
        WaitForState("PickCardState");
    }

    static void ToActionPhase()
    {
        ToDraft();
        // Always the first draft card, then the first continuation, so a fixed seed gives the same
        // hand in the action phase.
        Run("click card-0-container/card-control");
        WaitUntil(() => Shown("alternate-continuation-window-control"));
        Run("click card-0-container/event-card-control");
        WaitForState("PlayerActionPhaseState");
    }

    /// <summary>Plays the model (first choices, first playable cards) to the given point and continues there in the program.</summary>
    static async Task ContinueAt(int seed, int difficulty, Func<GameState, bool> at)
    {
        // The PlayThrough shares the program's services but plays the model only, without the
        // screen.
        var play = new PlayThrough(Services);
        var state = await play.Game.StartNewGameAsync(seed, difficulty, false, null, NarrativeLevel.Complicated);
        state = await play.PlayUntil(state, at);
        // The task is discarded rather than awaited, so callers wait on the controller state or
        // the screen afterwards.
        _ = Controller.ContinueGame(state, null, null);
    }

    /// <summary>Goes on as a user would (first card, first outcome, OK, end of turn) until the condition holds.</summary>
    static void PlayOnUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(120), "timed out; the controller is in " + State);
            // Arms are tried in order: a draft pick only while the draft window is open, then
            // continuations, end of turn, any OK button, and otherwise a wait.
            var command = State switch
            {
                "PickCardState" when Shown("draft-window-control") => "click card-0-container/card-control",
                "ChooseSimpleContinuationState" => "click card-0-container/event-card-control",
                "PlayerActionPhaseState" => "click primary-action-button",
                _ when Shown("ok-button") => "click ok-button",
                _ => "wait 0.1",
            };
            // Unlike Run, the result is not asserted; a refused command just leads to another
            // round of the loop.
            Player.Run(command);
        }
    }

    [Fact]
    public void ANewGameWithoutEnrichmentStartsAtItsIntroduction()
    {
        NewGame(12345);

        Assert.True(Shown("intro-window-control"));
        Assert.Equal("CONTINUE", Text("primary-action-button"));
        Assert.False(Game.IsEnriched);
        Assert.Equal(12345, Game.Seed);
        Assert.Equal("A river kingdom under siege", Game.Prompt);
        Assert.Equal(0, Game.Difficulty);
        // A game without enrichment tells no story: the model keeps it at the core narrative level.
        Assert.Equal(NarrativeLevel.Core, Game.NarrativeLevel);
        Assert.Equal(0, Player.ErrorCount);
    }

    [Fact]
    public void ASeedThatIsNotANumberLeavesTheNewGameMenuUsable()
    {
        // Same console steps as NewGame, but "twelve" goes in the seed field; the menu must stay
        // open with its start button rather than start a game.
        Run("key BackQuote", "set input-field Set UI_ShowEnrichmentToggle 1", "key Return", "key BackQuote", "click new-game-button",
            "set seed-text-field twelve", "set enrichment-toggle false", "click start-button");
        Assert.True(Shown("start-button"));

        Run("set seed-text-field 12345", "click start-button");
        WaitForState("ShowIntroState");
        Assert.Equal(12345, Game.Seed);
        Assert.Equal(0, Player.ErrorCount);
    }

    [Fact]
    public void TheIntroductionContinuesToTheFirstDraft()
    {
        NewGame(12345);
        ToDraft();

        Assert.True(Shown("draft-window-control"));
        Assert.Equal(GameStep.PlayerDraftSelection, Game.Step);
        Assert.Equal(1, Game.NumTurn);
        Assert.Equal(3, Game.DraftedCards.Count);
    }

    [Fact]
    public void ADraftedCardGoesToTheHandAndTheMinimizedDraftReopens()
    {
        NewGame(12345);
        ToDraft();
        // Kept before the click, because after it the draft list no longer holds the pick; the
        // hand is then matched by type and cost.
        var picked = Game.DraftedCards[2];

        Run("click minimize-button");
        Assert.False(Shown("draft-window-control"));
        Assert.Equal("SELECT CARD", Text("primary-action-button"));
        Run("click primary-action-button");
        Assert.True(Shown("draft-window-control"));

        Run("click card-2-container/card-control");
        WaitUntil(() => Game.Step == GameStep.PlayerEventOutcomeSelection);
        Assert.Contains(Game.Hand, id => Game.CardList[id].CardType == picked.CardType && Game.CardList[id].Cost == picked.Cost);
        // For seed 12345 the hand holds three cards before the pick, so four after it.
        Assert.Equal(4, Game.Hand.Count);
    }

    [Fact]
    public void ADraftedCharacterIsRenamedAndAnInvalidNameIsRefused()
    {
        // Seed 3 at "Master" is used because its first draft card is a character, which is what
        // opens the rename window.
        NewGame(3, "Master");
        ToDraft();
        Assert.Equal(CardType.Character, Game.DraftedCards[0].CardType);

        Run("click card-0-container/card-control");
        WaitForState("RenameCardState");
        // The value after the field name is a blank name. Confirming it must leave the controller
        // in RenameCardState with the window still shown.
        Run("set card-name-textfield  ", "click confirm-button");
        Assert.Equal("RenameCardState", State);
        Assert.True(Shown("rename-card-window-control"));

        Run("set card-name-textfield Queen Ysolde", "key Enter");
        WaitUntil(() => Game.Step == GameStep.PlayerEventOutcomeSelection);
        Assert.Contains(Game.Hand, id => Game.CardList[id].Name == "Queen Ysolde");
    }

    [Fact]
    public void TheRenameOptionTurnsRenamingOffAndOn()
    {
        NewGame(3, "Master");
        ToDraft();
        Run("click card-0-container/card-control");
        WaitForState("RenameCardState");

        var settings = Services.GetRequiredService<UserSettings>();
        // The toggle is the inverse of the setting: checking it turns RenameCharacterCards off,
        // and unchecking it turns it back on.
        Run("set option-toggle true");
        Assert.False(settings.RenameCharacterCards);
        Run("set option-toggle false");
        Assert.True(settings.RenameCharacterCards);
    }

    [Fact]
    public void ChoosingHowTheStoryGoesOnLeadsToTheActionPhase()
    {
        NewGame(12345);
        ToDraft();
        Run("click card-2-container/card-control");
        WaitUntil(() => Shown("alternate-continuation-window-control"));
        Assert.Equal("ChooseSimpleContinuationState", State);
        var influence = Game.Resources.Influence;

        Run("click card-1-container/event-card-control");

        WaitForState("PlayerActionPhaseState");
        Assert.Equal(GameStep.PlayerActionPhase, Game.Step);
        // With seed 12345, choosing the second continuation grants exactly 2 influence, compared
        // with the value taken before the click.
        Assert.Equal(influence + 2, Game.Resources.Influence);
        Assert.Equal("END TURN", Text("primary-action-button"));
    }

    [Fact]
    public void ACardThatCannotBePaidForIsRefused()
    {
        NewGame(12345);
        ToActionPhase();
        var goal = Game.CardList[Game.Hand[0]];
        Assert.True(goal.Cost.Gold > Game.Resources.Gold);

        // The half-second wait gives a refused play time to show; the state and hand are then
        // unchanged.
        Run("click hand-control/card-control[0]", "wait 0.5");

        Assert.Equal("PlayerActionPhaseState", State);
        Assert.Contains(goal.ID, Game.Hand);
    }

    [Fact]
    public void AUnitIsPlacedOnAClickedCellAndAPlacementIsCancelledOnEmptySpace()
    {
        NewGame(12345);
        ToActionPhase();
        var unit = Game.CardList[Game.Hand[1]];
        Assert.Equal(CardType.Unit, unit.CardType);

        Run("click hand-control/card-control[1]");
        Assert.Equal("DeterminePositionState", State);
        // Clicking the empty Surface cancels the placement, and the unit stays in hand.
        Run("click Surface");
        Assert.Equal("PlayerActionPhaseState", State);
        Assert.Contains(unit.ID, Game.Hand);

        Run("click hand-control/card-control[1]", "click FullCollider");
        WaitForState("PlayerActionPhaseState");
        Assert.DoesNotContain(unit.ID, Game.Hand);
        Assert.Equal(CardZone.Board, Game.CardList[unit.ID].Zone);
        // FullCollider is the cell of card 0 here, so the placed unit takes that card's board
        // position.
        Assert.Equal(Game.CardList[0].BoardPosition, Game.CardList[unit.ID].BoardPosition);
    }

    [Fact]
    public void ACardsAbilityIsUsedAndUndone()
    {
        NewGame(12345);
        ToActionPhase();
        Run("click hand-control/card-control[2]");
        WaitForState("PlayerActionPhaseState");
        // The console adds influence so the ability below can be paid. With the 6 influence it
        // costs, it yields 4 supplies, as the next assertions check.
        Run("key BackQuote", "set input-field AddInfluence 10", "key Return", "key BackQuote");
        WaitUntil(() => Game.Resources.Influence >= 6);
        var resources = Game.Resources;

        Run("click global-conditions-control/card-control");
        Assert.Equal("ChooseFromContextOptionsState", State);
        Run("click context-options-control/Button");
        WaitForState("PlayerActionPhaseState");
        Assert.Equal(resources.Influence - 6, Game.Resources.Influence);
        Assert.Equal(resources.Supplies + 4, Game.Resources.Supplies);

        Run("click undo-button");
        // Undo is proven by the resources matching the snapshot taken before the ability, then by
        // the controller settling.
        WaitUntil(() => Game.Resources == resources);
        WaitForState("PlayerActionPhaseState");
    }

    [Fact]
    public void ANewGameLeavesNothingToUndoFromTheLastOne()
    {
        NewGame(12345);
        ToActionPhase();
        Run("click hand-control/card-control[2]");
        WaitForState("PlayerActionPhaseState");
        Assert.True(Controller.CanUndo);

        Run("click back-to-menu-button");
        // The second game uses a different seed, so an undo history carried over from the first
        // would show up as CanUndo.
        NewGame(54321);
        Assert.False(Controller.CanUndo);
    }

    [Fact]
    public async Task ATargetCardIsSelectedOnTheBoard()
    {
        await ContinueAt(3, 4, s => s.Step == GameStep.PlayerTargetSelection);
        WaitForState("SelectTargetCardState");

        // The user clicks the board's cards and tokens until the highlighted target takes the click.
        var board = GameObject.All.Where(g => g != null && g.activeInHierarchy && g.GetComponent<Collider>() != null && g.name != "Surface")
            .GroupBy(g => g.name).SelectMany(n => n.Select((_, i) => $"{n.Key}[{i}]")).ToList();
        // TakeWhile is lazy, so clicking stops right after the click that moved the controller out
        // of target selection.
        foreach (var name in board.TakeWhile(_ => State == "SelectTargetCardState"))
            Run("click " + name);

        WaitUntil(() => Game.Step != GameStep.PlayerTargetSelection);
        Assert.NotEqual("SelectTargetCardState", State);
    }

    [Fact]
    public void EndingTheTurnCastsAThreatAndTheNextTurnBegins()
    {
        NewGame(12345);
        ToActionPhase();

        Run("click primary-action-button");
        WaitUntil(() => Shown("threat-card-played-control"));
        Assert.Equal(2, Game.NumTurn);
        Assert.Equal(GameStep.ThreatCasting, Game.Step);

        Run("click ok-button");
        WaitForState("PickCardState");
        Assert.Equal("Turn: 2", Text("turn-label"));
    }

    [Fact]
    public async Task ACombatIsFoughtAndConfirmed()
    {
        // Seed 3 at difficulty 4, played by the model to turn 11's action phase, reaches a combat
        // within the 120-second play-on limit.
        await ContinueAt(3, 4, s => s.NumTurn == 11 && s.Step == GameStep.PlayerActionPhase);
        PlayOnUntil(() => Shown("combat-window-control"));
        Assert.Equal(GameStep.ThreatCombatDamageDistribution, Game.Step);

        Run("click confirm-button");

        WaitUntil(() => Game.Step != GameStep.ThreatCombatDamageDistribution);
        Assert.False(Shown("combat-window-control"));
    }

    [Fact]
    public async Task TheActTransitionIsShownAndContinued()
    {
        await ContinueAt(2, 4, s => s.Step == GameStep.ActGeneration);
        PlayOnUntil(() => Shown("continue-button"));
        // The act number is read while the transition screen is up, before continuing.
        Assert.Equal(2, Game.Act.NumAct);

        Run("click continue-button");

        PlayOnUntil(() => State == "PlayerActionPhaseState");
        // The new act's goal must appear among the shown texts once the action phase is reached
        // again.
        Assert.Contains(Player.Shown().OfType<TextElement>(), e => e.text?.Contains("Narrative Goal for Act 2") == true);
    }

    [Fact]
    public async Task AGameRunsOutOfTurnsToItsEpilogue()
    {
        // Starting at turn 14 leaves few turns, so playing on ends the game by running out of
        // them.
        await ContinueAt(3, 4, s => s.NumTurn == 14 && s.Step == GameStep.PlayerActionPhase);
        PlayOnUntil(() => Game.Step == GameStep.GameEnded && State == "EndGameEventState");

        Assert.Equal(GameStatus.LostOutOfTurns, Game.Status);
        Run("click minimize-button");
        Assert.Equal("EPILOGUE", Text("primary-action-button"));
    }

    [Fact]
    public void TheMenuLeavesTheGameAndContinueGoesBackToIt()
    {
        NewGame(12345);
        ToActionPhase();
        var state = Game;

        Run("click back-to-menu-button");
        Assert.True(Shown("continue-game-button"));
        Assert.False(Shown("game-control"));

        Run("click continue-game-button");
        Assert.True(Shown("game-control"));
        // Same object, not an equal copy: continuing from the menu resumes the exact GameState
        // left behind.
        Assert.Same(state, Game);
        Assert.Equal("PlayerActionPhaseState", State);
    }
}
