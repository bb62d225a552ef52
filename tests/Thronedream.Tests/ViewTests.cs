/*
 * Drives the view through a simulated player loop: StartView builds the camera, UI document,
 * provider, user folders and view services; Frame runs one frame of messages, coroutines, tweens
 * and scheduled work; Await keeps calling Frame until a task finishes. InScene wraps each test,
 * routing continuations through a MainThreadContext and capturing standard error, then tears the
 * scene down so the next test starts empty. One test checks that each registered UI control is
 * built with the expected root; the other plays a unit card and follows its state changes through
 * the shown controls.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using DG.Tweening;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;
using Object = UnityEngine.Object;

namespace Thronedream.Tests;

// The view as GameManager starts it: the scene objects it looks up, the program's provider and the view services
// initialised; the frames run here as the player runs them. The scene is shared with StartTests: run alone.
[CollectionDefinition("scene", DisableParallelization = true)]
public class SceneCollection;

[Collection("scene")]
public class ViewTests
{
    /// <summary>
    /// Continuations posted during a test queue here and run only when Frame or teardown pumps
    /// them.
    /// </summary>
    readonly MainThreadContext Context = new();
    /// <summary>
    /// Reference equality, and Add returning false after the first time, give each behaviour
    /// exactly one Start, on the first frame it is active and enabled.
    /// </summary>
    readonly HashSet<Component> Started = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Exceptions raised by pumped continuations; InScene fails the test if any were collected.
    /// </summary>
    readonly List<Exception> Errors = [];

    IServiceProvider StartView()
    {
        _ = ModelProvider.UserData;
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("UI").AddComponent<UIDocument>().panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
        var provider = MainHelper.GenerateServiceProvider();
        var folders = provider.GetRequiredService<IUserDataParameters>();
        // The user-data, cache, image-cache and saves folders named by the provider are created
        // before the view services are initialised.
        foreach (var folder in new[] { folders.UserDataFolder, folders.CacheFolder, folders.ImageCacheFolder, folders.SavesFolder })
            Directory.CreateDirectory(folder);
        ViewServices.InitializeServices(provider);
        return provider;
    }

    void Frame()
    {
        // Fixed 1/60 s step, so time-based work advances by one 60 fps frame per call.
        Time.Advance(1f / 60f);
        Context.Pump(Errors.Add);
        // The object list is copied because Start can create or destroy objects; an object
        // inactive now gets Start on a later frame once it is active.
        foreach (var go in GameObject.All.ToList())
            foreach (var c in go.GetAllComponents())
                if (go.activeInHierarchy && c is MonoBehaviour { enabled: true } mb && Started.Add(mb))
                    Messages.Call(mb, "Start");
        // Update runs before coroutines, tweens and scheduled work; LateUpdate and end-of-frame
        // coroutines come last.
        Messages.Broadcast("Update");
        Coroutines.Tick();
        DOTween.Tick();
        Scheduler.Tick();
        Messages.Broadcast("LateUpdate");
        Coroutines.TickEndOfFrame();
    }

    T Await<T>(Task<T> task)
    {
        // The untyped overload waits and rethrows any failure before Result is read.
        Await((Task)task);
        return task.Result;
    }

    void Await(Task task)
    {
        var clock = Stopwatch.StartNew();
        // Runs frames until the task completes or 30 seconds pass; the 1 ms sleep when nothing is
        // queued keeps the loop from spinning.
        while (!task.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Frame();
            if (Context.IsEmpty) Thread.Sleep(1);
        }
        // Fails on timeout; GetResult then rethrows the task's own exception rather than an
        // AggregateException.
        Assert.True(task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    void InScene(Action<IServiceProvider> test)
    {
        var context = SynchronizationContext.Current;
        var error = Console.Error;
        var log = new StringWriter();
        SynchronizationContext.SetSynchronizationContext(Context);
        // Standard error is captured so that any logged line starting with Error: or Exception:
        // fails the test.
        Console.SetError(log);
        try
        {
            test(StartView());
            Assert.Empty(Errors);
            Assert.DoesNotMatch("(?m)^(Error|Exception): ", log.ToString());
        }
        finally
        {
            Console.SetError(error);
            // This runs even when the test fails: tweens are killed, root objects destroyed, and
            // continuations queued by teardown drained with their errors discarded before the
            // previous context returns.
            DOTween.KillAll();
            foreach (var go in GameObject.All.Where(g => g.transform.parent == null).ToList())
                Object.Destroy(go);
            Context.Pump(_ => { });
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    /// <summary>
    /// Inserts a hyphen before each capital except the first, then lower-cases: HandControl gives
    /// hand-control, StoryWindowControl gives story-window-control.
    /// </summary>
    static string RootName(Type control) => Regex.Replace(control.Name, "(?<!^)([A-Z])", "-$1").ToLowerInvariant();

    [Fact]
    public void EveryRegisteredControlIsMadeFromItsDocument() => InScene(provider =>
    {
        var registered = new ServiceCollection();
        ViewServices.RegisterServices(registered);
        // Only non-keyed registrations whose service type is a UIControl; Distinct drops types
        // registered more than once.
        var controls = registered.Where(d => !d.IsKeyedService && typeof(UIControl).IsAssignableFrom(d.ServiceType))
                                 .Select(d => d.ServiceType).Distinct().ToList();

        // Pins the number of control types, so adding or removing one means changing this count.
        Assert.Equal(23, controls.Count);
        Assert.All(controls, type =>
        {
            var control = (UIControl)provider.GetRequiredService(type);
            Assert.NotNull(control.Root);
            Assert.Equal(RootName(type), control.Root.name);
            // Root.userData must point back at the control that owns it.
            Assert.Same(control, control.Root.userData);
        });
        var document = provider.GetRequiredKeyedService<UIDocument>("Root UI Document").rootVisualElement;
        // These nine controls must sit directly under the root document's visual element rather
        // than inside another control.
        Assert.All([typeof(GameControl), typeof(StoryWindowControl), typeof(BugReportingControl), typeof(ContextOptionsControl), typeof(ConsoleControl),
                    typeof(MessageBoxControl), typeof(StatusMessagesControl), typeof(TextTooltipControl), typeof(CardTooltipControl)],
                   type => Assert.Same(document, ((UIControl)provider.GetRequiredService(type)).Root.parent));
    });

    /// <summary>
    /// Only shown elements count, so hidden elements with the same name are ignored.
    /// </summary>
    static IEnumerable<string> Texts(UIControl control, string name) =>
        control.Root.Query<TextElement>(name).ToList().Where(e => e.IsShown).Select(e => e.text);

    static int Shown(UIControl control, string name) => control.Root.Query<VisualElement>(name).ToList().Count(e => e.IsShown);

    static void AssertHandShows(HandControl hand, ViewState viewState)
    {
        Assert.Equal(viewState.HandView.Count(), Shown(hand, "card-control"));
        Assert.Equal(viewState.HandView.Select(c => c.Name ?? ""), Texts(hand, "title-label"));
        // The view-state cost uses tags such as <gold>; the label shows each as a sprite, so
        // <gold> becomes <sprite name="metric-gold">.
        Assert.Equal(viewState.HandView.Select(c => Regex.Replace(c.Cost, "<(\\w+)>", "<sprite name=\"metric-$1\">")), Texts(hand, "cost-label"));
    }

    static void AssertMetricsShow(MetricsControl metrics, GameState state) =>
        Assert.Equal([state.Resources.Gold, state.Resources.Supplies, state.Resources.Influence],
                     Texts(metrics, "text-label").Select(t => int.Parse(t.Split(' ')[0])));

    [Fact]
    public void AViewStateIsShownAndAPlayedUnitsChangesArePlayedToTheirEnd() => InScene(provider =>
    {
        var play = new PlayThrough(provider);
        var state = Await(play.Game.StartNewGameAsync(12, 2, false, null, NarrativeLevel.Full));
        state = Await(play.PlayUntil(state, s => s.Step == GameStep.PlayerActionPhase));
        var viewService = provider.GetRequiredService<IViewService>();
        var mapping = provider.GetRequiredService<IViewMappingService>();
        var hand = provider.GetRequiredService<HandControl>();
        var metrics = provider.GetRequiredService<MetricsControl>();
        var act = provider.GetRequiredService<ActControl>();

        var viewState = mapping.GetViewState(state, null);
        // Reset and Show come before the first Update, after which the game control must be
        // visible.
        viewService.Reset();
        viewService.Show();
        Await(viewService.Update(viewState));

        Assert.True(provider.GetRequiredService<GameControl>().IsVisible);
        Assert.Equal(state.Hand, viewState.HandView.Select(c => c.CardID));
        AssertHandShows(hand, viewState);
        AssertMetricsShow(metrics, state);
        Assert.Equal($"Turn: {state.NumTurn}", Texts(act, "turn-label").Single());
        Assert.Contains($"<b>{viewState.ActView.TurnsLeft}</b> Turns Left", Texts(act, "text-label").Single());

        // As ControllerService plays an action's state changes: each mapped change shown, then the view updated.
        var unit = state.Hand.Select(id => state.CardList[id]).First(c => c.CardType is CardType.Unit or CardType.Character && play.Query.CanPlayCard(state, c));
        var position = play.Query.GetPlayablePositions(state, unit).First(p => p.Item2).Item1;
        var played = Await(play.Game.ExecuteAsync(state.WithStateChanges([]), new PlayCardAction(unit.ID, position)));
        var changes = played.StateChanges;
        var shown = new List<string>();
        for (var i = 0; i < changes.Count; i++)
        {
            var change = provider.GetRequiredService<IStateChangeMappingService>().MapStateChange(state, viewState, changes[i], i + 1 < changes.Count ? changes[i + 1] : null);
            if (change != null)
            {
                // Each mapped change is run through frames until its task ends, and no tween may
                // still be active afterwards.
                Await(viewService.ShowViewStateChangeAsync(change));
                Assert.Equal(0, DOTween.TotalActiveTweens());
                shown.Add(change.GetType().Name);
            }
            state = changes[i].PostChangeState;
            // The previous view state is passed in, and the view is updated after every change,
            // whether or not it was mapped.
            viewState = mapping.GetViewState(state, viewState);
            Await(viewService.Update(viewState));
        }

        Assert.Equal(["TokenPlayedStateChange", "TokenBecomesExertedStateChange"], shown);
        AssertMetricsShow(metrics, state);
        Assert.DoesNotContain(unit.ID, viewState.HandView.Select(c => c.CardID));
        // The played card has left the hand, and the hand control shows one card element per
        // remaining card.
        Assert.Equal(state.Hand.Count, Shown(hand, "card-control"));
        AssertHandShows(hand, viewState);
        var token = viewState.BoardView[position.Row, position.Column].Tokens.Single();
        Assert.Equal(unit.ID, token.CardID);
        Assert.True(token.IsExerted);
        // Exactly one active object carries the token's name, so the played token was created once
        // and not duplicated.
        Assert.Single(GameObject.All, g => g.activeInHierarchy && g.name == "Token - " + token.Name);
    });
}
