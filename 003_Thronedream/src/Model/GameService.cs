/*
 * Drives one game session as a turn-based state machine over an immutable-style GameState, where
 * each operation returns a new state built with With* calls. Player actions come in through
 * ExecuteAsync, which checks the current GameStep, applies the action through the domain services
 * and, for some actions, advances the machine through the private Step method. Step handles one
 * stage at a time. It chains straight into the next stage when no player input is needed, and
 * otherwise stops so the caller can present the state. Generative work is begun early with a task
 * handler's StartTask and awaited in a later stage through
 * ExecuteTaskWithRetryOnEnrichmentErrorAsync. Saving and loading round-trip the state as JSON and
 * restart any generation tasks recorded in it.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System;
using System.IO;
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Model.Persistence;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.EndGame;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.StartTurn;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Actions;

namespace Telmetra.Thronedream.Model
{
    /// <summary>
    /// Holds no mutable game data of its own: every method takes the current GameState and returns
    /// the next one, so the caller owns the state between calls and must pass back the latest
    /// result each time.
    /// </summary>
    internal class GameService : IGameService
    {
        /// <summary>
        /// Domain services, each called from the step or action that needs it; all stateful data
        /// flows through the GameState arguments rather than these fields.
        /// </summary>
        readonly IGameParameters GameParameters;
        readonly IGameStateLoader GameStateLoader;
        readonly IImagePersistence ImagePersistence;
        readonly IPlayService PlayService;
        readonly IJsonService JsonService;
        readonly IThreatService ThreatService;
        readonly IResourceService ResourceService;
        readonly ICombatService CombatService;
        readonly IUnitService UnitService;
        readonly ICharacterService CharacterService;
        readonly ITargettingService TargettingService;
        readonly IEndTurnService EndTurnService;
        readonly IEndGameService EndGameService;
        readonly IAbilityService AbilityService;
        readonly ICardService CardService;
        readonly IEventService EventService;
        readonly IContextSummarizationService ContextSummarizationService;
        readonly IEnrichmentClient EnrichmentClient;
        readonly IStartTurnService StartTurnService;
        readonly IActService ActService;

        /// <summary>
        /// Task handlers for generative work; each is started with StartTask in one step, awaited
        /// in a later step, and restarted from LoadAsync when the loaded state still carries its
        /// task state.
        /// </summary>
        readonly IGenerateIntroTaskHandler GenerateIntroTaskHandler;
        readonly IGenerateInitialPositionTaskHandler GenerateInitialPositionTaskHandler;
        readonly IGenerateInitialHandTaskHandler GenerateInitialHandTaskHandler;
        readonly IGenerateAnticipatedThreatTaskHandler GenerateAnticipatedThreatTaskHandler;
        readonly IDraftPlayerCardsTaskHandler DraftPlayerCardsTaskHandler;
        readonly IGenerateEventTaskHandler GenerateEventTaskHandler;
        readonly IGenerateActTaskHandler GenerateActTaskHandler;
        readonly IGenerateActDetailsTaskHandler GenerateActDetailsTaskHandler;
        readonly ISummarizeContextTaskHandler SummarizeContextTaskHandler;
        readonly IGenerateEndGameEventTaskHandler GenerateEndGameEventTaskHandler;

        /// <summary>
        /// Only used to note when the threat-casting phase is skipped during ThreatGeneration.
        /// </summary>
        readonly Logger Logger = Logger<GameService>.Instance;

        /// <summary>
        /// The ten task handlers are required and each null argument throws ArgumentNullException
        /// naming the parameter; the services in the first group are assigned as passed.
        /// </summary>
        public GameService(
            IGameParameters gameParameters,
            IGameStateLoader gameStateLoader,
            IImagePersistence imagePersistence,
            IPlayService playService,
            IJsonService jsonService,
            IThreatService threatService,
            IResourceService resourceService,
            ICombatService combatService,
            IUnitService unitService,
            ICharacterService characterService,
            ITargettingService targettingService,
            IEndTurnService endTurnService,
            IEndGameService endGameService,
            IAbilityService abilityService,
            ICardService cardService,
            IEventService eventService,
            IContextSummarizationService contextSummarizationService,
            IEnrichmentClient enrichmentClient,
            IStartTurnService startTurnService,
            IActService actService,

            IGenerateIntroTaskHandler generateIntroTaskHandler,
            IGenerateInitialPositionTaskHandler generateInitialPositionTaskHandler,
            IGenerateInitialHandTaskHandler generateInitialHandTaskHandler,
            IGenerateAnticipatedThreatTaskHandler generateThreatTaskHandler,
            IDraftPlayerCardsTaskHandler draftPlayerCardsTaskHandler,
            IGenerateEventTaskHandler generateEventTaskHandler,
            IGenerateActTaskHandler generateActTaskHandler,
            IGenerateActDetailsTaskHandler generateActDetailsTaskHandler,
            ISummarizeContextTaskHandler summarizeContextTaskHandler,
            IGenerateEndGameEventTaskHandler generateEndGameEventTaskHandler
        )
        {
            this.GameParameters = gameParameters;
            this.GameStateLoader = gameStateLoader;
            this.ImagePersistence = imagePersistence;
            this.PlayService = playService;
            this.JsonService = jsonService;
            this.ThreatService = threatService;
            this.ResourceService = resourceService;
            this.CombatService = combatService;
            this.UnitService = unitService;
            this.CharacterService = characterService;
            this.TargettingService = targettingService;
            this.EndTurnService = endTurnService;
            this.EndGameService = endGameService;
            this.AbilityService = abilityService;
            this.CardService = cardService;
            this.EventService = eventService;
            this.ContextSummarizationService = contextSummarizationService;
            this.EnrichmentClient = enrichmentClient;
            this.StartTurnService = startTurnService;
            this.ActService = actService;

            // The null-coalescing throw runs before the field is set, so a missing handler fails
            // construction rather than surfacing later during a Step call.
            this.GenerateIntroTaskHandler = generateIntroTaskHandler ?? throw new ArgumentNullException(nameof(generateIntroTaskHandler));
            this.GenerateInitialPositionTaskHandler = generateInitialPositionTaskHandler ?? throw new ArgumentNullException(nameof(generateInitialPositionTaskHandler));
            this.GenerateInitialHandTaskHandler = generateInitialHandTaskHandler ?? throw new ArgumentNullException(nameof(generateInitialHandTaskHandler));
            this.GenerateAnticipatedThreatTaskHandler = generateThreatTaskHandler ?? throw new ArgumentNullException(nameof(generateThreatTaskHandler));
            this.DraftPlayerCardsTaskHandler = draftPlayerCardsTaskHandler ?? throw new ArgumentNullException(nameof(draftPlayerCardsTaskHandler));
            this.GenerateEventTaskHandler = generateEventTaskHandler ?? throw new ArgumentNullException(nameof(generateEventTaskHandler));
            this.GenerateActTaskHandler = generateActTaskHandler ?? throw new ArgumentNullException(nameof(generateActTaskHandler));
            this.GenerateActDetailsTaskHandler = generateActDetailsTaskHandler ?? throw new ArgumentNullException(nameof(generateActDetailsTaskHandler));
            this.SummarizeContextTaskHandler = summarizeContextTaskHandler ?? throw new ArgumentNullException(nameof(summarizeContextTaskHandler));
            this.GenerateEndGameEventTaskHandler = generateEndGameEventTaskHandler ?? throw new ArgumentNullException(nameof(generateEndGameEventTaskHandler));
        }

        /// <summary>
        /// Builds the first state of a game and leaves it at GameStep.IntroGeneration, so the first
        /// StepAction runs intro generation. The enriched path also fetches the player character's
        /// name, description, image, setting and notes before returning.
        /// </summary>
        public async Task<GameState> StartNewGameAsync(int seed, int difficulty, bool isEnriched, string prompt, NarrativeLevel narrativeLevel)
        {
            GameState state;
            if (isEnriched)
            {
                // Only the enriched path requires a prompt; the non-enriched path below passes
                // prompt through as given.
                if (prompt == null)
                {
                    throw new ArgumentNullException(nameof(prompt), "Prompt must be provided when enriching the game.");
                }
                // The state is created before the enrichment call because the call needs
                // state.GetSessionTurn() as an argument.
                state = new GameState(AppSettings.Version, prompt, seed, difficulty, isEnriched, narrativeLevel, seed, GameParameters.BoardSize);
                // Awaits the enrichment service directly, so an error here propagates to the
                // caller instead of being wrapped as a retryable error like the Step tasks.
                var initialPosition = await EnrichmentClient.GetInitialPositionAsync(state.GetSessionTurn(), prompt, narrativeLevel, false);
                state = state
                    .WithStep(GameStep.IntroGeneration) // Put in a step to force a regeneration if it failed the first time
                    .WithPCName(initialPosition.Name)
                    .WithPCDescription(initialPosition.Description);
                // The image URL from the initial position is downloaded and only the returned id
                // is kept in the state; the image data itself lives outside the state.
                var imageId = await EnrichmentClient.DownloadImageAsync(initialPosition.ImageURL);
                state = state
                    .WithPCImageID(imageId)
                    .WithSetting(initialPosition.Setting)
                    .WithNotes(initialPosition.Notes);
            }
            else
            {
                // Without enrichment the narrativeLevel argument is ignored and the enum default
                // is stored instead.
                state = new GameState(AppSettings.Version, prompt, seed, difficulty, isEnriched, default(NarrativeLevel), seed, GameParameters.BoardSize);
                state = state.WithStep(GameStep.IntroGeneration);
            }
            // Applies the start-of-turn threat increase for turn one here; TurnEndTransition
            // applies it for every later turn, so each turn gets exactly one increase on either
            // path.
            state = ThreatService.StartOfTurnThreatValueIncrease(state);
            return state;
        }

        /// <summary>
        /// Writes the state as JSON to filePath, keeping one backup of the file being replaced.
        /// With bakeImageData the image data from the cache is embedded first so the file can be
        /// loaded without the cache.
        /// </summary>
        public async Task Save(GameState game, string filePath, bool bakeImageData)
        {
            if (bakeImageData)
            {
                // Only the local copy is replaced, so the caller's state keeps its stripped form
                // whether or not images are baked in.
                game = await ImagePersistence.AddImageDataFromCacheAsync(game);
            }
            // Ensure the directory exists before saving
            var json = JsonService.Serialize(game);
            // Serialization happens before any file work, so a serialization failure leaves both
            // the existing file and its backup untouched.
            var directory = Path.GetDirectoryName(filePath);
            Directory.CreateDirectory(directory);

            // Save the current file (if it exists) with a "_(prev)" suffix
            if (File.Exists(filePath))
            {
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                var extension = Path.GetExtension(filePath);
                // For example "saves/game.json" gives the backup "saves/game_(prev).json"; a file
                // without an extension gives "name_(prev)".
                var backupFileName = $"{fileNameWithoutExt}_(prev){extension}";
                var backupFilePath = Path.Combine(directory, backupFileName);
                // Copying before the write below means the backup always holds the last
                // successfully saved content, and overwrite: true keeps only one previous
                // generation.
                File.Copy(filePath, backupFilePath, overwrite: true);
            }

            // The new content is written over the original path only after the backup exists.
            await File.WriteAllTextAsync(filePath, json);
        }

        /// <summary>
        /// Loads a saved game, moves any embedded image data into the image cache and, when
        /// continueTasks is set, restarts each generation task that was still pending at save time.
        /// Returns null unchanged when the loader yields no state.
        /// </summary>
        public async Task<GameState> LoadAsync(string filePath, bool continueTasks)
        {
            var state = await GameStateLoader.LoadAsync(filePath);

            if (state != null)
            {
                await ImagePersistence.PopulateCacheWithImageDataAsync(state);
                // Stripping after populating the cache keeps images reachable by id while the
                // in-memory state carries no image bytes, matching the form Save expects when
                // bakeImageData is false.
                state = ImagePersistence.StripImageData(state);

                // A game saved at the Autosave pause resumes at StartTurn, which is the step Step
                // would have moved to next anyway.
                if (state.Step == GameStep.Autosave)
                {
                    state = state.WithStep(GameStep.StartTurn);
                }

                // Each check looks at a separate task-state field, so several tasks can be
                // restarted in one load; each restart takes the state produced by the previous
                // one.
                if (continueTasks)
                {
                    if (state.GenerateInitialPositionTaskState != null)
                    {
                        state = GenerateInitialPositionTaskHandler.RestartTask(state, true);
                    }
                    if (state.GenerateInitialHandTaskState != null)
                    {
                        state = GenerateInitialHandTaskHandler.RestartTask(state, true);
                    }
                    if (state.GenerateActDetailsTaskState != null)
                    {
                        state = GenerateActDetailsTaskHandler.RestartTask(state, true);
                    }
                    if (state.GenerateThreatCardTaskState != null)
                    {
                        state = GenerateAnticipatedThreatTaskHandler.RestartTask(state, true);
                    }
                    if (state.DraftPlanningCardsTaskState != null)
                    {
                        state = DraftPlayerCardsTaskHandler.RestartTask(state, true);
                    }
                    if (state.GenerateEventTaskState != null)
                    {
                        state = GenerateEventTaskHandler.RestartTask(state, true);
                    }
                    if (state.SummarizeContextTaskState != null)
                    {
                        state = SummarizeContextTaskHandler.RestartTask(state, true);
                    }
                    if (state.GenerateEndGameEventTaskState != null)
                    {
                        state = GenerateEndGameEventTaskHandler.RestartTask(state, true);
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Reuses an already generated game with new seed, difficulty and narrative level. It
        /// re-seeds the random generator, resets both card type sequences to their defaults and
        /// returns to IntroGeneration.
        /// </summary>
        public GameState ResetPregeneratedGame(GameState state, int seed, int difficulty, NarrativeLevel narrativeLevel)
        {
            state = state
                .WithSeed(seed)
                .WithDifficulty(difficulty)
                .WithNarrativeLevel(narrativeLevel);
            // The generator is advanced from its current position with Jump rather than recreated;
            // the cast to ulong turns a negative seed into a large value, for example -1 becomes
            // 18446744073709551615.
            state = state.WithRandom(state.Random.Jump((ulong)seed))
                .WithPlanningCardTypeSequence(CardTypeSequence.Default)
                .WithThreatCardTypeSequence(CardTypeSequence.Default);
            // Because the IntroGeneration step only runs intro generation when state.Act is null,
            // a reset game that already has an act keeps it and goes straight to starting the
            // position and act-detail tasks.
            state = state
                .WithStep(GameStep.IntroGeneration);

            return state;
        }

        /// <summary>
        /// Applies one player action and returns the resulting state. Every action except
        /// StepAction first checks that the current step allows it and throws
        /// InvalidOperationException otherwise; only some actions then advance the state machine.
        /// </summary>
        public async Task<GameState> ExecuteAsync(GameState state, IGameAction action)
        {
            // Record the action in the action history.
            state = state.WithActionHistory(
                (state.ActionHistory ?? ImmutableList<IGameAction>.Empty).Add(action)
            );

            // A StepAction carries no data; it just advances from whatever step the state is at,
            // which is how the caller moves through stages that paused for display.
            if (action is StepAction)
            {
                return await Step(state);
            }
            else if (action is PickCardAction pickCardAction)
            {
                // The action is appended to ActionHistory above before this check, so a rejected
                // action throws before any new state is returned.
                if (state.Step != GameStep.PlayerDraftSelection)
                {
                    throw new InvalidOperationException("It is not the player's turn to choose a card.");
                }
                var (updatedState, newCard) = PlayService.PickCard(state, pickCardAction.DraftedCardIdx, pickCardAction.NewName);
                state = updatedState;
                // Moves to EventGeneration without running it; the next StepAction generates the
                // event.
                return state.WithStep(GameStep.EventGeneration);
            }
            else if (action is ChooseStoryContinuationAction chooseStoryContinuationAction)
            {
                if (state.Step != GameStep.PlayerEventOutcomeSelection)
                {
                    throw new InvalidOperationException("It is not the player's turn to choose an event outcome.");
                }
                // With no pending event the outcome index is never read; Step still runs the
                // PlayerEventOutcomeSelection stage below. An index outside Outcomes throws from
                // the indexer.
                if (state.Event != null)
                {
                    var eventOutcome = state.Event.Outcomes[chooseStoryContinuationAction.ContinuationIdx];
                    state = EventService.ApplyEventOutcome(state, state.Event, eventOutcome);
                    state = state.WithEvent(null);
                }
                // The state is still at PlayerEventOutcomeSelection here, so Step runs the
                // post-event win check and sets up the action phase.
                return await Step(state);
            }
            else if (action is PlayCardAction playCardAction)
            {
                if (state.Step != GameStep.PlayerActionPhase)
                {
                    throw new InvalidOperationException("It is not the player's turn to play a card.");
                }
                var card = CardService.GetCard(state, playCardAction.CardID);
                // Playing a card keeps the state in PlayerActionPhase, so the player may play more
                // cards or use abilities until an EndTurnAction arrives.
                var (newState, _) = PlayService.PlayCard(state, card, playCardAction.BoardPosition);
                state = newState;

                // A win is checked after each card or ability; on a win the end-game event task is
                // started and the next StepAction awaits it in WonGameEventGeneration.
                var (hasWon, updatedState) = EndGameService.PostActionOrAbilityCheck(state);
                state = updatedState;
                if (hasWon)
                {
                    state = state.WithStep(GameStep.WonGameEventGeneration);
                    state = GenerateEndGameEventTaskHandler.StartTask(state);
                }
                return state;
            }
            else if (action is UseAbilityAction useAbilityAction)
            {
                if (state.Step != GameStep.PlayerActionPhase)
                {
                    throw new InvalidOperationException("It is not the player's turn to play a card or use abilities.");
                }
                var card = CardService.GetCard(state, useAbilityAction.CardID);
                var abilities = AbilityService.GetAbilities(state, card);
                var ability = abilities[useAbilityAction.AbilityIdx];
                state = AbilityService.UseAbility(state, card, ability, useAbilityAction.BoardPosition);

                var (hasWon, updatedState) = EndGameService.PostActionOrAbilityCheck(state);
                state = updatedState;
                if (hasWon)
                {
                    state = state.WithStep(GameStep.WonGameEventGeneration);
                    state = GenerateEndGameEventTaskHandler.StartTask(state);
                }
                return state;
            }
            else if (action is EndTurnAction)
            {
                if (state.Step != GameStep.PlayerActionPhase)
                {
                    throw new InvalidOperationException("It is not the player's turn to play a card.");
                }
                // Ending the turn goes straight into the movement checks and, if they finish, into
                // player combat within the same call.
                return await Step(state.WithStep(GameStep.PlayerMovementChecks));
            }
            else if (action is SelectTargetCardAction selectTargetCardAction)
            {
                if (state.Step != GameStep.PlayerTargetSelection)
                {
                    throw new InvalidOperationException("It is not the player's turn to select a target card.");
                }
                // A negative SourceCardID means the targeting has no source card, and null is
                // passed on; the target card id is always looked up.
                var sourceCard = selectTargetCardAction.SourceCardID >= 0 ? CardService.GetCard(state, selectTargetCardAction.SourceCardID) : null;
                var targetCard = CardService.GetCard(state, selectTargetCardAction.TargetCardID);

                return TargettingService.OnTargetSelected(state, sourceCard, targetCard);
            }
            else if (action is ModifyDamageDistributionAction modifyDamageDistributionAction)
            {
                // Damage can be redistributed in either combat stage, threat combat or player
                // combat, and the change does not advance the step.
                if (state.Step != GameStep.ThreatCombatDamageDistribution && state.Step != GameStep.PlayerCombatDamageDistributionAndEndTurnChecks)
                {
                    throw new InvalidOperationException("It is not the player's turn to modify the damage distribution.");
                }
                var card = CardService.GetCard(state, modifyDamageDistributionAction.CardID);
                var delta = modifyDamageDistributionAction.DamageDelta;

                // Returns after the change so the player can adjust again before confirming.
                return CombatService.ModifyDistribution(state, card, delta);
            }
            else if (action is ConfirmDamageDistributionAction)
            {
                if (state.Step != GameStep.ThreatCombatDamageDistribution && state.Step != GameStep.PlayerCombatDamageDistributionAndEndTurnChecks)
                {
                    throw new InvalidOperationException("It is not the player's turn to modify the damage distribution.");
                }
                // Concludes the combat and then re-enters Step at the same combat stage, where
                // StartOrContinueCombatPhase decides whether the phase is finished or another
                // combat needs distributing.
                state = CombatService.ConcludeCombat(state);
                return await Step(state);
            }
            else
            {
                // Reached by any action type not matched above, including a null action.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Runs the stage named by state.Step and returns the next state. Stages that need no
        /// player input call Step again recursively, so one call can pass through several stages.
        /// Stages that need input or a pause set the next step and return. GameEnded has no case,
        /// so stepping a finished game throws from the default branch.
        /// </summary>
        private async Task<GameState> Step(GameState state)
        {
            switch (state.Step)
            {
                case GameStep.IntroGeneration:
                    {
                        // The intro is generated only once; a state that already has an act, such
                        // as a reset pregenerated game, skips it.
                        if (state.Act == null)
                        {
                            state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateIntroTaskHandler, state);
                        }
                        // Both tasks are only started here; the position task is awaited in the
                        // next stage and the act-details task one stage after, so their work can
                        // overlap.
                        state = GenerateActDetailsTaskHandler.StartTask(state);
                        state = GenerateInitialPositionTaskHandler.StartTask(state);
                        state = state.WithStep(GameStep.InitialPositionGeneration);
                        break;
                    }
                case GameStep.InitialPositionGeneration:
                    {
                        // Starting the hand task only after the position result is in gives the
                        // hand generation the updated state to work from.
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateInitialPositionTaskHandler, state);
                        state = GenerateInitialHandTaskHandler.StartTask(state);
                        state = state.WithStep(GameStep.IntroDetailsGeneration);
                        break;
                    }
                case GameStep.IntroDetailsGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateActDetailsTaskHandler, state);
                        state = state.WithStep(GameStep.InitialHandGeneration);
                        break;
                    }
                case GameStep.InitialHandGeneration:
                    {
                        // The draft and event tasks for the first turn are started here so they
                        // can run during the autosave pause and the first turn's countdowns.
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateInitialHandTaskHandler, state);
                        state = DraftPlayerCardsTaskHandler.StartTask(state);
                        state = GenerateEventTaskHandler.StartTask(state);
                        state = state.WithStep(GameStep.Autosave);
                        break;
                    }
                // A pause point where the caller can autosave; LoadAsync maps this step to
                // StartTurn, and the next StepAction does the same here.
                case GameStep.Autosave:
                    {
                        state = state.WithStep(GameStep.StartTurn);
                        break;
                    }
                case GameStep.StartTurn:
                case GameStep.EffectsCountdown:
                    {
                        var (allCountdownsFinished, updatedState) = StartTurnService.ProcessEffectCountdowns(state);
                        state = updatedState;
                        // While countdowns remain, Step returns with whatever step
                        // ProcessEffectCountdowns set, and later StepActions re-enter here until
                        // all are finished.
                        if (allCountdownsFinished)
                        {
                            // The first turn skips threat movement, threat combat and threat
                            // generation and goes straight to producing resources.
                            if (state.NumTurn == 1)
                            {
                                state = await Step(state.WithStep(GameStep.ResourceGeneration));
                            }
                            else
                            {
                                state = await Step(state.WithStep(GameStep.ThreatMovement));
                            }
                        }
                        break;
                    }
                case GameStep.ThreatMovement:
                    {
                        var (isFinished, updatedState) = ThreatService.StartOrContinueThreatMovementPhase(state);
                        state = updatedState;
                        if (isFinished)
                        {
                            // Threat combat starts in the same call once movement finishes; until
                            // then, each StepAction continues the movement phase.
                            state = await Step(state.WithStep(GameStep.ThreatCombatDamageDistribution));
                        }
                        break;
                    }
                case GameStep.ThreatCombatDamageDistribution:
                    {
                        var (combatPhaseFinished, resolvedState) = CombatService.StartOrContinueCombatPhase(state);
                        state = resolvedState;
                        // If the phase is not finished the step stays at
                        // ThreatCombatDamageDistribution, letting the player modify and confirm
                        // the distribution; when finished, the checks wait for the next
                        // StepAction.
                        if (combatPhaseFinished)
                        {
                            state = state.WithStep(GameStep.PostThreatCombatChecks);
                        }
                        break;
                    }
                case GameStep.PostThreatCombatChecks:
                    {
                        var (threatCapturePhaseFinished, apprehendCheckState) = CharacterService.StartOrContinueThreatCapturePhase(state);
                        state = apprehendCheckState;
                        if (threatCapturePhaseFinished)
                        {
                            // The end-game check runs only after the capture phase finishes; the
                            // resulting status picks between the won and lost event steps.
                            var (gameEndExecuted, endGameState) = EndGameService.PostThreatPhaseCheck(state);
                            state = endGameState;
                            if (gameEndExecuted)
                            {
                                if (state.Status == GameStatus.Won)
                                {
                                    state = state.WithStep(GameStep.WonGameEventGeneration);
                                }
                                else
                                {
                                    state = state.WithStep(GameStep.LostGameEventGeneration);
                                }
                                state = GenerateEndGameEventTaskHandler.StartTask(state);
                                break;
                            }
                            else
                            {
                                var (goalAchieved, actGoalAchievedState) = ActService.ActGoalAchievedCheck(state);
                                state = actGoalAchievedState;
                                if (goalAchieved)
                                {
                                    // StepRegister remembers where to resume after the new act;
                                    // ActDetailsGeneration reads it to return to ThreatGeneration
                                    // here, or to TurnEndTransition when the act ends after player
                                    // combat.
                                    state = state.WithStepRegister(GameStep.ThreatGeneration).WithStep(GameStep.ActGeneration);
                                    state = GenerateActTaskHandler.StartTask(state);
                                }
                                else
                                {
                                    state = await Step(state.WithStep(GameStep.ThreatGeneration));
                                }
                            }
                        }
                        break;
                    }
                case GameStep.ThreatGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateAnticipatedThreatTaskHandler, state);
                        // A CastingCardID of -1 means the threat task produced no castable card,
                        // so the casting stage is skipped and the turn moves on to resources.
                        if (state.CastingCardID != -1)
                        {
                            state = state.WithStep(GameStep.ThreatCasting);
                        }
                        else
                        {
                            Logger.Info("Skipping threat card phase due to threat card not being playable.");
                            state = state.WithStep(GameStep.ResourceGeneration);
                        }
                        {
                            // The cast and the event-task start run on a separate copy; only its
                            // random generator and event task fields are carried back, so the step
                            // chosen above and the rest of the state come from the original.
                            var resolvedState = ProcessThreatCardCast(state);
                            resolvedState = GenerateEventTaskHandler.StartTask(resolvedState);
                            state = state
                                .WithRandom(resolvedState.Random)
                                .WithGenerateEventTaskState(resolvedState.GenerateEventTaskState)
                                .WithGenerateEventTask(resolvedState.GenerateEventTask);
                        }
                        break;
                    }
                case GameStep.ThreatCasting:
                    {
                        state = ProcessThreatCardCast(state);
                        break;
                    }
                case GameStep.ResourceGeneration:
                    {
                        // Reset the threat card cast. There's always a new one created during a threat turn.
                        state = state.WithCastingCardID(-1);

                        // Resources are produced before the draft is awaited, and the step then
                        // waits for the next StepAction to run DraftGeneration.
                        state = ResourceService.GenerateResources(state);
                        state = state.WithStep(GameStep.DraftGeneration);
                        break;
                    }
                case GameStep.DraftGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(DraftPlayerCardsTaskHandler, state);
                        // Adds the resource-generating effects found in this draft's cards to the
                        // running total kept across every draft of the game.
                        var totalResourceGens = state.NumResourceGeneratingEffectsInAllDrafts + ResourceService.CountNumResourceGeneratingEffectsForEachResourceType(state.DraftedCards);
                        state = state.WithNumResourceGeneratingEffectsInAllDrafts(totalResourceGens);
                        state = state.WithStep(GameStep.PlayerDraftSelection);
                        break;
                    }
                case GameStep.EventGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateEventTaskHandler, state);

                        state = state.WithStep(GameStep.PlayerEventOutcomeSelection);

                        // With no event to choose from, the outcome stage runs at once, so the
                        // player is not asked for a choice.
                        if (state.Event == null)
                        {
                            state = await Step(state);
                        }
                        break;
                    }
                case GameStep.PlayerEventOutcomeSelection:
                    {
                        var (hasWon, updatedState) = EndGameService.PostActionOrAbilityCheck(state);
                        state = updatedState;
                        if (hasWon)
                        {
                            state = state.WithStep(GameStep.WonGameEventGeneration);
                            state = GenerateEndGameEventTaskHandler.StartTask(state);
                        }
                        else
                        {
                            // Summarization is only started here; it is awaited at the end of
                            // player combat if its task was created.
                            if (ContextSummarizationService.DoesContextNeedSummarization(state))
                            {
                                state = SummarizeContextTaskHandler.StartTask(state);
                            }
                            // The next turn's threat and draft tasks start before the action
                            // phase, so they can run while the player acts.
                            state = GenerateAnticipatedThreatTaskHandler.StartTask(state);
                            state = DraftPlayerCardsTaskHandler.StartTask(state);

                            state = state.WithStep(GameStep.PlayerActionPhase);
                        }
                        break;
                    }
                case GameStep.PlayerMovementChecks:
                    {
                        var (isFinished, updatedState) = UnitService.StartOrContinuePlayerMovedPhase(state);
                        state = updatedState;
                        if (isFinished)
                        {
                            state = await Step(state.WithStep(GameStep.PlayerCombatDamageDistributionAndEndTurnChecks));
                        }
                        break;
                    }
                case GameStep.PlayerCombatDamageDistributionAndEndTurnChecks:
                    {
                        var (combatPhaseFinished, resolvedState) = CombatService.StartOrContinueCombatPhase(state);
                        state = resolvedState;
                        if (combatPhaseFinished)
                        {
                            // Awaits the summarization started during PlayerEventOutcomeSelection
                            // before the end-of-turn check; when no task was started this is
                            // skipped.
                            if (state.SummarizeContextTask != null)
                            {
                                state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(SummarizeContextTaskHandler, state);
                            }
                            var (hasGameEnded, newState) = EndGameService.EndOfTurnCheck(state);
                            state = newState;
                            if (hasGameEnded)
                            {
                                if (state.Status == GameStatus.Won)
                                {
                                    state = state.WithStep(GameStep.WonGameEventGeneration);
                                }
                                else
                                {
                                    state = state.WithStep(GameStep.LostGameEventGeneration);
                                }
                                state = GenerateEndGameEventTaskHandler.StartTask(state);
                            }
                            else
                            {
                                var (goalAchieved, actGoalAchievedState) = ActService.ActGoalAchievedCheck(state);
                                state = actGoalAchievedState;
                                if (goalAchieved)
                                {
                                    // Same act-goal branch as after threat combat, but the
                                    // register holds TurnEndTransition so the turn ends normally
                                    // once the new act's details are ready.
                                    state = state.WithStepRegister(GameStep.TurnEndTransition).WithStep(GameStep.ActGeneration);
                                    state = GenerateActTaskHandler.StartTask(state);
                                }
                                else
                                {
                                    state = await Step(state.WithStep(GameStep.TurnEndTransition));
                                }
                            }
                        }
                        break;
                    }
                case GameStep.ActGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateActTaskHandler, state);
                        state = GenerateActDetailsTaskHandler.StartTask(state);
                        state = state.WithStep(GameStep.ActDetailsGeneration);
                        break;
                    }
                case GameStep.ActDetailsGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateActDetailsTaskHandler, state);
                        state = GenerateAnticipatedThreatTaskHandler.StartTask(state);
                        state = DraftPlayerCardsTaskHandler.StartTask(state);
                        // Both tasks are restarted here so the next threat and draft use the new
                        // act's details; the register then picks where the interrupted turn
                        // resumes.
                        if (state.StepRegister == GameStep.ThreatGeneration)
                        {
                            state = await Step(state.WithStep(GameStep.ThreatGeneration));
                        }
                        else
                        {
                            state = await Step(state.WithStep(GameStep.TurnEndTransition));
                        }
                        break;
                    }
                case GameStep.TurnEndTransition:
                    {
                        state = EndTurnService.EndTurn(state);
                        // The turn counter rises only here, so turn one ends up as turn two after
                        // its first full pass; stopping at Autosave lets the caller save at each
                        // turn boundary.
                        state = state.WithNumTurn(state.NumTurn + 1).WithStep(GameStep.Autosave);
                        // The threat increase for the new turn is applied at the end of the old
                        // one, matching the single increase StartNewGameAsync gives turn one.
                        state = ThreatService.StartOfTurnThreatValueIncrease(state);
                        break;
                    }
                case GameStep.WonGameEventGeneration:
                case GameStep.LostGameEventGeneration:
                    {
                        state = await ExecuteTaskWithRetryOnEnrichmentErrorAsync(GenerateEndGameEventTaskHandler, state);
                        state = state.WithStep(GameStep.GameEnded);

                        break;
                    }
                // Reached by GameEnded, player-input steps such as PlayerDraftSelection and
                // PlayerActionPhase, and any step not listed.
                default:
                    throw new InvalidOperationException($"Unexpected state step: {state.Step}");
            }
            return state;
        }

        /// <summary>
        /// Completes the pending threat card cast and always moves on to ResourceGeneration, which
        /// then resets CastingCardID to -1.
        /// </summary>
        GameState ProcessThreatCardCast(GameState state)
        {
            state = ThreatService.FinishCastingThreatCard(state);
            state = state.WithStep(GameStep.ResourceGeneration);
            return state;
        }

        /// <summary>
        /// Awaits a generation task and, when it fails with an EnrichmentOperationException, throws
        /// a RetryableErrorException holding a delegate that restarts the same handler's task with
        /// false. The caller can apply that delegate to its state and step again. Any other
        /// exception passes through unchanged.
        /// </summary>
        async Task<GameState> ExecuteTaskWithRetryOnEnrichmentErrorAsync(IGenerativeAsyncTaskHandler taskHandler, GameState state)
        {
            try
            {
                return await taskHandler.ExecuteTaskAsync(state);
            }
            catch (EnrichmentOperationException)
            {
                // The delegate closes over the handler, not the state, so it restarts the task on
                // whatever state the caller passes in; the original exception is not attached.
                throw new RetryableErrorException(s => taskHandler.RestartTask(s, false));
            }
        }
    }
}
