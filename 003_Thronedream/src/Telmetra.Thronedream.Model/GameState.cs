/*
 * Holds the whole state of one game as an immutable object: every property has a private setter,
 * and each change goes through a With method that copies the instance with the protected copy
 * constructor and overrides one property. Newtonsoft.Json persists the members marked JsonProperty
 * through their private setters, while the live enrichment Task objects, the StateChanges list and
 * IsStoryMode are skipped. Each of the nine enrichment tasks is paired with a serialized GameState
 * snapshot property, so after a reload the snapshot can be present while its task is null.
 * WithAllEnrichmentTasksRemoved and MinifyForEnrichmentTasks build lighter copies by clearing
 * those pairs and other data.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model {
    public class GameState {
        /// <summary>
        /// A negative Order sorts Version ahead of the properties that set no order, so it is
        /// written first in the saved JSON.
        /// </summary>
        [JsonProperty(Order = -2)]
        public Version Version { get; private set; }

        /// <summary>
        /// A fresh Guid string per game built by the public constructor; copies keep it, and
        /// GetSessionTurn pairs it with NumTurn.
        /// </summary>
        [JsonProperty]
        public string SessionID { get; private set; }

        [JsonProperty]
        public string Prompt { get; private set; }

        [JsonProperty]
        public int Seed { get; private set; }

        [JsonProperty]
        public int Difficulty { get; private set; }

        /// <summary>
        /// When false, ContextSummarizationService.DoesContextNeedSummarization returns false no
        /// matter how many turns have passed.
        /// </summary>
        [JsonProperty]
        public bool IsEnriched { get; private set; }

        [JsonProperty]
        public NarrativeLevel NarrativeLevel { get; private set; }

        [JsonProperty]
        public GameStatus Status { get; private set; }

        [JsonProperty]
        public string PCName { get; private set; }

        [JsonProperty]
        public string PCDescription { get; private set; }

        [JsonProperty]
        public string PCImageID { get; private set; }

        [JsonProperty]
        public Setting Setting { get; private set; }

        [JsonProperty]
        public string Notes { get; private set; }

        /// <summary>
        /// Starts at 1; the summarization check subtracts the turn of the leading SummaryElement
        /// from this value.
        /// </summary>
        [JsonProperty]
        public int NumTurn { get; private set; }

        [JsonProperty]
        public GameStep Step { get; private set; }

        [JsonProperty]
        public int StepIteration { get; private set; }

        [JsonProperty]
        public GameStep StepRegister { get; private set; }

        /// <summary>
        /// Seeded from the constructor's randomSeed argument, which is separate from the Seed
        /// property.
        /// </summary>
        [JsonProperty]
        public ImmutableRandom Random { get; private set; }

        [JsonProperty]
        public ImmutableList<Card> CardList { get; private set; }

        [JsonProperty]
        public Immutable2DArray<BoardCell> Board { get; private set; }

        [JsonProperty]
        public ImmutableList<int> Hand { get; private set; }

        [JsonProperty]
        public ImmutableList<int> ActiveConditions { get; private set; }

        [JsonProperty]
        public ImmutableList<Card> DraftedCards { get; private set; }

        [JsonProperty]
        public int CastingCardID { get; private set; }

        [JsonProperty]
        public ResourceAmount Resources { get; private set; }

        [JsonProperty]
        public ImmutableList<StoryCharacter> StoryCharacters { get; private set; }

        [JsonProperty]
        public ImmutableList<IStoryElement> Story { get; private set; }

        /// <summary>
        /// ContextSummarizationService treats index 0 specially: a SummaryElement there marks the
        /// last summarized turn and is replaced by the next summary.
        /// </summary>
        [JsonProperty]
        public ImmutableList<IHistoricalElement> History { get; private set; }

        [JsonProperty]
        public Act Act { get; private set; }

        [JsonProperty]
        public Event Event { get; private set; }

        [JsonProperty]
        public SmallEvent SmallEvent { get; private set; }

        [JsonProperty]
        public CombatData Combat { get; private set; }

        [JsonProperty]
        public TargetData TargetData { get; private set; }

        [JsonProperty]
        public bool WasLastEventNegative { get; private set; }

        [JsonProperty]
        public bool IsInMidGame { get; private set; }

        [JsonProperty]
        public double ThreatValue { get; private set; }

        [JsonProperty]
        public double ThreatValueAdditionalForAct { get; private set; }

        [JsonProperty]
        public int ThreatTurn { get; private set; }

        [JsonProperty]
        public CardTypeSequence PlanningCardTypeSequence { get; private set; }

        [JsonProperty]
        public CardTypeSequence ThreatCardTypeSequence { get; private set; }

        [JsonProperty]
        public ResourceAmount NumResourceGeneratingEffectsInAllDrafts { get; private set; }

        [JsonProperty]
        public ResourceAmount NumResourceCostingEffectsInAllThreats { get; private set; }

        [JsonProperty]
        public int ResourceGenerationConvertedTotalModifier { get; private set; }

        [JsonProperty]
        public int PlayerDomainSizeModifier { get; private set; }

        /// <summary>
        /// Left null by the public constructor and set to null by MinifyForEnrichmentTasks, so
        /// readers must allow for null.
        /// </summary>
        [JsonProperty]
        public ImmutableDictionary<string, string> ImageData { get; private set; }

        [JsonProperty]
        public ImmutableList<IGameAction> ActionHistory { get; private set; }

        /// <summary>
        /// Not saved, so after a load this is the empty list set by the JSON constructor, whatever
        /// it held before saving.
        /// </summary>
        [JsonIgnore]
        public ImmutableList<IStateChange> StateChanges { get; private set; }

        /// <summary>
        /// Snapshot stored beside GenerateActOverviewTask; unlike the task it is serialized,
        /// nesting a whole GameState in the JSON. The eight snapshot properties that follow work
        /// the same way for their tasks.
        /// </summary>
        [JsonProperty]
        public GameState GenerateActOverviewTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateActDetailsTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateInitialPositionTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateThreatCardTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateInitialHandTaskState { get; private set; }

        [JsonProperty]
        public GameState DraftPlanningCardsTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateEventTaskState { get; private set; }

        [JsonProperty]
        public GameState SummarizeContextTaskState { get; private set; }

        [JsonProperty]
        public GameState GenerateEndGameEventTaskState { get; private set; }

        /// <summary>
        /// Live tasks are never serialized; after a load all nine are null even where their
        /// snapshot is set, so code must not assume a task exists because its snapshot does.
        /// </summary>
        [JsonIgnore]
        public Task<ActOverview> GenerateActOverviewTask { get; private set; }

        [JsonIgnore]
        public Task<ActDetails> GenerateActDetailsTask { get; private set; }

        [JsonIgnore]
        public Task<(Card card, ImmutableArray<StoryCharacter> characters)> GenerateInitialPositionTask { get; private set; }

        [JsonIgnore]
        public Task<ThreatCard> GenerateThreatCardTask { get; private set; }

        [JsonIgnore]
        public Task<ImmutableArray<Card>> GenerateInitialHandTask { get; private set; }

        [JsonIgnore]
        public Task<ImmutableArray<Card>> DraftPlanningCardsTask { get; private set; }

        [JsonIgnore]
        public Task<Event> GenerateEventTask { get; private set; }

        /// <summary>
        /// While this is non-null, DoesContextNeedSummarization returns false, so a second summary
        /// is not requested while one is pending.
        /// </summary>
        [JsonIgnore]
        public Task<SummaryElementAndPlan> SummarizeContextTask { get; private set; }

        [JsonIgnore]
        public Task<Event> GenerateEndGameEventTask { get; private set; }

        /// <summary>
        /// Derived from NarrativeLevel on each read and kept out of the JSON, so it cannot disagree
        /// with NarrativeLevel after a load.
        /// </summary>
        [JsonIgnore]
        public bool IsStoryMode => NarrativeLevel == NarrativeLevel.Full;

        /// <summary>
        /// Starts a new game: fresh session ID, turn 1, status InProgress and empty collections.
        /// Properties not assigned here, such as the player-character fields, Setting, Act, Event,
        /// Combat, ImageData and every task pair, keep their default of null, zero or false.
        /// </summary>
        public GameState(Version version, string prompt, int seed, int difficulty, bool isEnriched, NarrativeLevel narrativeLevel, int randomSeed, BoardPos boardSize) {
            Version = version;
            // Each call yields a different session ID; WithSessionID can replace it later.
            SessionID = Guid.NewGuid().ToString();
            Prompt = prompt;
            Seed = seed;
            Difficulty = difficulty;
            IsEnriched = isEnriched;
            NarrativeLevel = narrativeLevel;
            Status = GameStatus.InProgress;
            // With no summary yet the check counts from turn 0, so for NumTurnsToSummarize 5 the
            // first summary is due at turn 5 (5 - 0 >= 5).
            NumTurn = 1;
            Random = new ImmutableRandom(randomSeed);
            CardList = ImmutableList<Card>.Empty;
            // Every cell is created and given its own position before wrapping. Example: 3 rows by
            // 4 columns builds 12 cells, and board[2, 3] holds BoardPos(2, 3).
            var board = new BoardCell[boardSize.Row, boardSize.Column];
            for (int row = 0; row < boardSize.Row; row++) {
                for (int column = 0; column < boardSize.Column; column++) {
                    board[row, column] = new BoardCell(new BoardPos(row, column));
                }
            }
            Board = new Immutable2DArray<BoardCell>(board);
            Hand = ImmutableList<int>.Empty;
            ActiveConditions = ImmutableList<int>.Empty;
            DraftedCards = ImmutableList<Card>.Empty;
            CastingCardID = -1;
            Resources = ResourceAmount.Free;
            StoryCharacters = ImmutableList<StoryCharacter>.Empty;
            Story = ImmutableList<IStoryElement>.Empty;
            History = ImmutableList<IHistoricalElement>.Empty;
            PlanningCardTypeSequence = CardTypeSequence.Default;
            ThreatCardTypeSequence = CardTypeSequence.Default;
            NumResourceGeneratingEffectsInAllDrafts = ResourceAmount.Free;
            NumResourceCostingEffectsInAllThreats = ResourceAmount.Free;
            ActionHistory = ImmutableList<IGameAction>.Empty;
            StateChanges = ImmutableList<IStateChange>.Empty;
        }

        /// <summary>
        /// Newtonsoft.Json calls this private constructor, then fills each JsonProperty member
        /// through its private setter.
        /// </summary>
        [JsonConstructor]
        private GameState() {
            // StateChanges is not in the JSON; without this line it would be null after a load,
            // and AddStateChange would throw when it calls Add.
            StateChanges = ImmutableList<IStateChange>.Empty;
        }

        /// <summary>
        /// Shallow copy: lists, snapshots and tasks are shared by reference with other, and the
        /// collections are immutable types. Each property must appear here; one left out would be
        /// reset to its default by every With call.
        /// </summary>
        protected GameState(GameState other) {
            Version = other.Version;
            SessionID = other.SessionID;
            Prompt = other.Prompt;
            Seed = other.Seed;
            Difficulty = other.Difficulty;
            IsEnriched = other.IsEnriched;
            NarrativeLevel = other.NarrativeLevel;
            Status = other.Status;
            PCName = other.PCName;
            PCDescription = other.PCDescription;
            PCImageID = other.PCImageID;
            Setting = other.Setting;
            Notes = other.Notes;
            NumTurn = other.NumTurn;
            Step = other.Step;
            StepIteration = other.StepIteration;
            StepRegister = other.StepRegister;
            Random = other.Random;
            CardList = other.CardList;
            Board = other.Board;
            Hand = other.Hand;
            ActiveConditions = other.ActiveConditions;
            DraftedCards = other.DraftedCards;
            CastingCardID = other.CastingCardID;
            Resources = other.Resources;
            StoryCharacters = other.StoryCharacters;
            Story = other.Story;
            History = other.History;
            Act = other.Act;
            Event = other.Event;
            SmallEvent = other.SmallEvent;
            Combat = other.Combat;
            TargetData = other.TargetData;
            WasLastEventNegative = other.WasLastEventNegative;
            IsInMidGame = other.IsInMidGame;
            ThreatValue = other.ThreatValue;
            ThreatValueAdditionalForAct = other.ThreatValueAdditionalForAct;
            ThreatTurn = other.ThreatTurn;
            PlanningCardTypeSequence = other.PlanningCardTypeSequence;
            ThreatCardTypeSequence = other.ThreatCardTypeSequence;
            NumResourceGeneratingEffectsInAllDrafts = other.NumResourceGeneratingEffectsInAllDrafts;
            NumResourceCostingEffectsInAllThreats = other.NumResourceCostingEffectsInAllThreats;
            ResourceGenerationConvertedTotalModifier = other.ResourceGenerationConvertedTotalModifier;
            PlayerDomainSizeModifier = other.PlayerDomainSizeModifier;
            ImageData = other.ImageData;
            ActionHistory = other.ActionHistory;
            // Pending state changes carry through every With call until WithStateChanges or
            // MinifyForEnrichmentTasks replaces the list.
            StateChanges = other.StateChanges;
            GenerateActOverviewTaskState = other.GenerateActOverviewTaskState;
            GenerateActDetailsTaskState = other.GenerateActDetailsTaskState;
            GenerateInitialPositionTaskState = other.GenerateInitialPositionTaskState;
            GenerateThreatCardTaskState = other.GenerateThreatCardTaskState;
            GenerateInitialHandTaskState = other.GenerateInitialHandTaskState;
            DraftPlanningCardsTaskState = other.DraftPlanningCardsTaskState;
            GenerateEventTaskState = other.GenerateEventTaskState;
            SummarizeContextTaskState = other.SummarizeContextTaskState;
            GenerateEndGameEventTaskState = other.GenerateEndGameEventTaskState;
            // Task references are copied, so the old and new states point at the same running
            // Task.
            GenerateActOverviewTask = other.GenerateActOverviewTask;
            GenerateActDetailsTask = other.GenerateActDetailsTask;
            GenerateInitialPositionTask = other.GenerateInitialPositionTask;
            GenerateThreatCardTask = other.GenerateThreatCardTask;
            GenerateInitialHandTask = other.GenerateInitialHandTask;
            DraftPlanningCardsTask = other.DraftPlanningCardsTask;
            GenerateEventTask = other.GenerateEventTask;
            SummarizeContextTask = other.SummarizeContextTask;
            GenerateEndGameEventTask = other.GenerateEndGameEventTask;        }

        /// <summary>
        /// ContextSummarizationService passes this pair of session ID and current turn to the
        /// enrichment client.
        /// </summary>
        public SessionTurn GetSessionTurn() {
            return new SessionTurn(SessionID, NumTurn);
        }

        /// <summary>
        /// Appends to the unsaved change list on the copy; this instance keeps its own list
        /// unchanged.
        /// </summary>
        public GameState AddStateChange(IStateChange stateChange) {
            return new GameState(this) { StateChanges = StateChanges.Add(stateChange) };
        }

        /// <summary>
        /// Clears all nine task and snapshot pairs, eighteen properties, in one copy; everything
        /// else is kept.
        /// </summary>
        public GameState WithAllEnrichmentTasksRemoved() {
            return new GameState(this) {
                GenerateActOverviewTaskState = null,
                GenerateActOverviewTask = null,
                GenerateActDetailsTaskState = null,
                GenerateActDetailsTask = null,
                GenerateInitialPositionTaskState = null,
                GenerateInitialPositionTask = null,
                GenerateThreatCardTaskState = null,
                GenerateThreatCardTask = null,
                GenerateInitialHandTaskState = null,
                GenerateInitialHandTask = null,
                DraftPlanningCardsTaskState = null,
                DraftPlanningCardsTask = null,
                GenerateEventTaskState = null,
                GenerateEventTask = null,
                SummarizeContextTaskState = null,
                SummarizeContextTask = null,
                GenerateEndGameEventTaskState = null,
                GenerateEndGameEventTask = null,
            };
        }

        // The snapshot an enrichment task works on: no pending tasks, state changes, action history or baked images.
        public GameState MinifyForEnrichmentTasks() {
            // Two copies are made: the inner one drops the task pairs, the outer one overrides
            // three more properties on that result. Everything else, including History and Board,
            // stays shared with this state.
            return new GameState(WithAllEnrichmentTasksRemoved()) {
                StateChanges = ImmutableList<IStateChange>.Empty,
                ActionHistory = ImmutableList<IGameAction>.Empty,
                ImageData = null,
            };
        }

        /// <summary>
        /// Each With method allocates a full copy and changes one property; the receiver is never
        /// modified, and chaining N calls makes N copies.
        /// </summary>
        public GameState WithVersion(Version version) {
            return new GameState(this) { Version = version };
        }

        /// <summary>
        /// Replaces the constructor's Guid; GetSessionTurn then reports this ID.
        /// </summary>
        public GameState WithSessionID(string sessionID) {
            return new GameState(this) { SessionID = sessionID };
        }

        public GameState WithSeed(int seed) {
            return new GameState(this) { Seed = seed };
        }

        public GameState WithDifficulty(int difficulty) {
            return new GameState(this) { Difficulty = difficulty };
        }

        public GameState WithNarrativeLevel(NarrativeLevel narrativeLevel) {
            return new GameState(this) { NarrativeLevel = narrativeLevel };
        }

        public GameState WithStatus(GameStatus status) {
            return new GameState(this) { Status = status };
        }

        public GameState WithPCName(string pCName) {
            return new GameState(this) { PCName = pCName };
        }

        public GameState WithPCDescription(string pCDescription) {
            return new GameState(this) { PCDescription = pCDescription };
        }

        public GameState WithPCImageID(string pCImageID) {
            return new GameState(this) { PCImageID = pCImageID };
        }

        public GameState WithSetting(Setting setting) {
            return new GameState(this) { Setting = setting };
        }

        public GameState WithNotes(string notes) {
            return new GameState(this) { Notes = notes };
        }

        /// <summary>
        /// Raising the turn is what makes DoesContextNeedSummarization return true once the gap
        /// from the last summary reaches NumTurnsToSummarize.
        /// </summary>
        public GameState WithNumTurn(int numTurn) {
            return new GameState(this) { NumTurn = numTurn };
        }

        public GameState WithStep(GameStep step) {
            return new GameState(this) { Step = step };
        }

        public GameState WithStepIteration(int stepIteration) {
            return new GameState(this) { StepIteration = stepIteration };
        }

        public GameState WithStepRegister(GameStep stepRegister) {
            return new GameState(this) { StepRegister = stepRegister };
        }

        public GameState WithRandom(ImmutableRandom random) {
            return new GameState(this) { Random = random };
        }

        public GameState WithCardList(ImmutableList<Card> cardList) {
            return new GameState(this) { CardList = cardList };
        }

        public GameState WithBoard(Immutable2DArray<BoardCell> board) {
            return new GameState(this) { Board = board };
        }

        public GameState WithHand(ImmutableList<int> hand) {
            return new GameState(this) { Hand = hand };
        }

        public GameState WithActiveConditions(ImmutableList<int> activeConditions) {
            return new GameState(this) { ActiveConditions = activeConditions };
        }

        public GameState WithDraftedCards(ImmutableList<Card> draftedCards) {
            return new GameState(this) { DraftedCards = draftedCards };
        }

        public GameState WithCastingCardID(int castingCardID) {
            return new GameState(this) { CastingCardID = castingCardID };
        }

        public GameState WithResources(ResourceAmount resources) {
            return new GameState(this) { Resources = resources };
        }

        public GameState WithStoryCharacters(ImmutableList<StoryCharacter> storyCharacters) {
            return new GameState(this) { StoryCharacters = storyCharacters };
        }

        public GameState WithStory(ImmutableList<IStoryElement> story) {
            return new GameState(this) { Story = story };
        }

        /// <summary>
        /// ContextSummarizationService.IncorporateSummary stores its rebuilt list through this
        /// method.
        /// </summary>
        public GameState WithHistory(ImmutableList<IHistoricalElement> history) {
            return new GameState(this) { History = history };
        }

        public GameState WithAct(Act act) {
            return new GameState(this) { Act = act };
        }

        public GameState WithEvent(Event @event) {
            return new GameState(this) { Event = @event };
        }

        public GameState WithSmallEvent(SmallEvent smallEvent) {
            return new GameState(this) { SmallEvent = smallEvent };
        }

        public GameState WithCombat(CombatData combat) {
            return new GameState(this) { Combat = combat };
        }

        public GameState WithTargetData(TargetData targetData) {
            return new GameState(this) { TargetData = targetData };
        }

        public GameState WithWasLastEventNegative(bool wasLastEventNegative) {
            return new GameState(this) { WasLastEventNegative = wasLastEventNegative };
        }

        public GameState WithIsInMidGame(bool isInMidGame) {
            return new GameState(this) { IsInMidGame = isInMidGame };
        }

        public GameState WithThreatValue(double threatValue) {
            return new GameState(this) { ThreatValue = threatValue };
        }

        public GameState WithThreatValueAdditionalForAct(double threatValueAdditionalForAct) {
            return new GameState(this) { ThreatValueAdditionalForAct = threatValueAdditionalForAct };
        }

        public GameState WithThreatTurn(int threatTurn) {
            return new GameState(this) { ThreatTurn = threatTurn };
        }

        public GameState WithPlanningCardTypeSequence(CardTypeSequence planningCardTypeSequence) {
            return new GameState(this) { PlanningCardTypeSequence = planningCardTypeSequence };
        }

        public GameState WithThreatCardTypeSequence(CardTypeSequence threatCardTypeSequence) {
            return new GameState(this) { ThreatCardTypeSequence = threatCardTypeSequence };
        }

        public GameState WithNumResourceGeneratingEffectsInAllDrafts(ResourceAmount numResourceGeneratingEffectsInAllDrafts) {
            return new GameState(this) { NumResourceGeneratingEffectsInAllDrafts = numResourceGeneratingEffectsInAllDrafts };
        }

        public GameState WithNumResourceCostingEffectsInAllThreats(ResourceAmount numResourceCostingEffectsInAllThreats) {
            return new GameState(this) { NumResourceCostingEffectsInAllThreats = numResourceCostingEffectsInAllThreats };
        }

        public GameState WithResourceGenerationConvertedTotalModifier(int resourceGenerationConvertedTotalModifier) {
            return new GameState(this) { ResourceGenerationConvertedTotalModifier = resourceGenerationConvertedTotalModifier };
        }

        public GameState WithPlayerDomainSizeModifier(int playerDomainSizeModifier) {
            return new GameState(this) { PlayerDomainSizeModifier = playerDomainSizeModifier };
        }

        /// <summary>
        /// Null is accepted, the same value MinifyForEnrichmentTasks sets.
        /// </summary>
        public GameState WithImageData(ImmutableDictionary<string, string> imageData) {
            return new GameState(this) { ImageData = imageData };
        }

        public GameState WithActionHistory(ImmutableList<IGameAction> actionHistory) {
            return new GameState(this) { ActionHistory = actionHistory };
        }

        /// <summary>
        /// Replaces the whole list, whereas AddStateChange appends one item.
        /// </summary>
        public GameState WithStateChanges(ImmutableList<IStateChange> stateChanges) {
            return new GameState(this) { StateChanges = stateChanges };
        }

        /// <summary>
        /// Sets only the snapshot; GenerateActOverviewTask is left as it was. Each snapshot and
        /// task setter below likewise changes just its own half of a pair.
        /// </summary>
        public GameState WithGenerateActOverviewTaskState(GameState generateActOverviewTaskState) {
            return new GameState(this) { GenerateActOverviewTaskState = generateActOverviewTaskState };
        }

        public GameState WithGenerateActDetailsTaskState(GameState generateActDetailsTaskState) {
            return new GameState(this) { GenerateActDetailsTaskState = generateActDetailsTaskState };
        }

        public GameState WithGenerateInitialPositionTaskState(GameState generateInitialPositionTaskState) {
            return new GameState(this) { GenerateInitialPositionTaskState = generateInitialPositionTaskState };
        }

        public GameState WithGenerateThreatCardTaskState(GameState generateThreatCardTaskState) {
            return new GameState(this) { GenerateThreatCardTaskState = generateThreatCardTaskState };
        }

        public GameState WithGenerateInitialHandTaskState(GameState generateInitialHandTaskState) {
            return new GameState(this) { GenerateInitialHandTaskState = generateInitialHandTaskState };
        }

        public GameState WithDraftPlanningCardsTaskState(GameState draftPlanningCardsTaskState) {
            return new GameState(this) { DraftPlanningCardsTaskState = draftPlanningCardsTaskState };
        }

        public GameState WithGenerateEventTaskState(GameState generateEventTaskState) {
            return new GameState(this) { GenerateEventTaskState = generateEventTaskState };
        }

        /// <summary>
        /// Changing only this snapshot leaves SummarizeContextTask, and so the summarization gate,
        /// unchanged.
        /// </summary>
        public GameState WithSummarizeContextTaskState(GameState summarizeContextTaskState) {
            return new GameState(this) { SummarizeContextTaskState = summarizeContextTaskState };
        }

        public GameState WithGenerateEndGameEventTaskState(GameState generateEndGameEventTaskState) {
            return new GameState(this) { GenerateEndGameEventTaskState = generateEndGameEventTaskState };
        }

        public GameState WithGenerateActOverviewTask(Task<ActOverview> generateActOverviewTask) {
            return new GameState(this) { GenerateActOverviewTask = generateActOverviewTask };
        }

        public GameState WithGenerateActDetailsTask(Task<ActDetails> generateActDetailsTask) {
            return new GameState(this) { GenerateActDetailsTask = generateActDetailsTask };
        }

        public GameState WithGenerateInitialPositionTask(Task<(Card card, ImmutableArray<StoryCharacter> characters)> generateInitialPositionTask) {
            return new GameState(this) { GenerateInitialPositionTask = generateInitialPositionTask };
        }

        public GameState WithGenerateThreatCardTask(Task<ThreatCard> generateThreatCardTask) {
            return new GameState(this) { GenerateThreatCardTask = generateThreatCardTask };
        }

        public GameState WithGenerateInitialHandTask(Task<ImmutableArray<Card>> generateInitialHandTask) {
            return new GameState(this) { GenerateInitialHandTask = generateInitialHandTask };
        }

        public GameState WithDraftPlanningCardsTask(Task<ImmutableArray<Card>> draftPlanningCardsTask) {
            return new GameState(this) { DraftPlanningCardsTask = draftPlanningCardsTask };
        }

        public GameState WithGenerateEventTask(Task<Event> generateEventTask) {
            return new GameState(this) { GenerateEventTask = generateEventTask };
        }

        /// <summary>
        /// A non-null task here blocks DoesContextNeedSummarization until it is cleared with null
        /// or by WithAllEnrichmentTasksRemoved.
        /// </summary>
        public GameState WithSummarizeContextTask(Task<SummaryElementAndPlan> summarizeContextTask) {
            return new GameState(this) { SummarizeContextTask = summarizeContextTask };
        }

        /// <summary>
        /// Has the same Task&lt;Event&gt; type as GenerateEventTask but fills a separate slot, so
        /// setting one leaves the other untouched.
        /// </summary>
        public GameState WithGenerateEndGameEventTask(Task<Event> generateEndGameEventTask) {
            return new GameState(this) { GenerateEndGameEventTask = generateEndGameEventTask };
        }
    }
}
