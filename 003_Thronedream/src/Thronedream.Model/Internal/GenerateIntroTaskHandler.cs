/*
 * Produces the game's first act and its opening story entries. When the state is enriched,
 * ExecuteTaskAsync asks the enrichment client for a story intro and downloads its image; otherwise
 * it uses fixed placeholder texts with no image. Either way, the intro feeds an ActOverview that
 * ActService turns into an Act. StartTask and RestartTask hand the state back unchanged, so all of
 * the handler's changes come from ExecuteTaskAsync.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Acts;
using System.Collections.Immutable;
using System.Threading.Tasks;

using Telmetra.Thronedream.Model.Story;

namespace Telmetra.Thronedream.Model;

internal class GenerateIntroTaskHandler : IGenerateIntroTaskHandler {
  private readonly IEnrichmentClient EnrichmentClient;
  private readonly IContextService ContextService;
  private readonly IActService ActService;

  /// <exception cref="System.ArgumentNullException">One of the arguments is null</exception>
  public GenerateIntroTaskHandler(
    IEnrichmentClient enrichmentClient,
    IContextService contextService,
    IActService actService
  ) {
    EnrichmentClient = enrichmentClient ?? throw new System.ArgumentNullException(nameof(enrichmentClient));
    ContextService = contextService ?? throw new System.ArgumentNullException(nameof(contextService));
    ActService = actService ?? throw new System.ArgumentNullException(nameof(actService));
  }

  public GameState StartTask(GameState state) => state;

  public GameState RestartTask(GameState state, bool allowCachedResponse) => state;

  public async Task<GameState> ExecuteTaskAsync(GameState state) {
    // Get act introduction text
    StoryIntro intro;
    string? introImageID;
    if (state.IsEnriched) {
      var gameStateCore = this.ContextService.GetGameStateCore(state);
      // Cached responses are refused here whatever the caller wanted. The request is built from
      // the game-state core supplied by ContextService, the session turn and state.Prompt.
      intro = await EnrichmentClient.GetStoryIntroAsync(state.GetSessionTurn(), gameStateCore, state.Prompt, allowCachedResponse: false);
      introImageID = await EnrichmentClient.DownloadImageAsync(intro.IntroImageURL);
    }
    else {
      // Without enrichment the image URL is null, so no download is attempted and the act gets a
      // null image ID.
      intro = new StoryIntro(
          overviewText: "Narrative Goal for Act 1",
          styleAndToneGuideText: "Style & Tone Guide",
          introText: $"Act 1 Intro",
          introImageURL: null);
      introImageID = null;
    }

    // Create act
    ActOverview actOverview = new ActOverview(intro.NarrativeGoal, "", intro.IntroText, introImageID);
    Act newAct = ActService.CreateAct(state, actOverview);

    // The history entry and both story elements are stamped with turn 1. They take TransitionText
    // and TransitionImageID from the Act that ActService built, not from the intro fields
    // directly.
    return state.WithNotes(intro.StyleToneGuide)
                .WithAct(newAct)
                .WithHistory(state.History.Add(new TextHistoricalElement(turn: 1, newAct.TransitionText)))
                .WithStory(state.Story.Add(new CharacterIntroElement(turnNumber: 1))
                                      .Add(new EventStoryElement(newAct.TransitionText, newAct.TransitionImageID, 1, ImmutableArray<int>.Empty, ImmutableArray<int>.Empty)));

  }

}
