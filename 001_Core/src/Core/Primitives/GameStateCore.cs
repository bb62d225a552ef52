/*
 * Captures a whole game at one point as an immutable object: narrative level, player character,
 * setting, turn number, cards, story characters, history, resource and strength figures, and act
 * progress. Json.NET writes its fields and rebuilds it through the constructor. Members marked
 * IgnoreAndPopulate are dropped while they hold their default and restored to it when missing. The
 * JsonIgnore properties are derived from stored fields on each read, so they never go stale and
 * are never serialized.
 */
using Newtonsoft.Json;
using System.Collections.Immutable;
using System.ComponentModel;

namespace Telmetra.Thronedream.Core {
    public class GameStateCore {

        /// <summary>
        /// Defaults to Full, so a saved state without this member loads in story mode.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(NarrativeLevel.Full)]
        public readonly NarrativeLevel NarrativeLevel;
        
        public readonly string PCName;

        public readonly string PCDescription;

        public readonly Setting Setting;

        public readonly string Notes;

        public readonly int NumTurn;

        public readonly ImmutableArray<CardCore> CardList;
        public readonly ImmutableArray<StoryCharacterCore> StoryCharacterList;

        public readonly ImmutableArray<IHistoricalElement> History;

        public readonly int TotalResourcesGeneratedPerTurn;

        public readonly double PlanningMidUnitStrength;
        public readonly double AvgUnitStrengthProxy;

        /// <summary>
        /// Both goal strings are left out of JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly string NarrativeGoal;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly string NarrativeGoalClarification;

        /// <summary>
        /// Act number and start turn both default to 1, so states saved without them read as the
        /// first act starting on turn 1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(1)]
        public readonly int ActStartTurn;
        
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(1)]
        public readonly int ActNumber;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(ActProgress.Early)]
        public readonly ActProgress ActProgress;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(ActTimeLeft.Plenty)]
        public readonly ActTimeLeft ActTimeLeft;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(GameStatus.InProgress)]
        public readonly GameStatus Status;

        /// <summary>
        /// Omitted when 0 and read back as 0 when absent.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(0)]
        public readonly int PlayerDomainSizeModifier;

        /// <summary>
        /// True only for Full; every other level is not story mode.
        /// </summary>
        [JsonIgnore]
        public bool IsStoryMode => NarrativeLevel == NarrativeLevel.Full;

        /// <summary>
        /// True for every level except FistfulOfCards, so Full is both story mode and enriching,
        /// while FistfulOfCards is neither.
        /// </summary>
        [JsonIgnore]
        public bool IsEnrichingContinuations => NarrativeLevel != NarrativeLevel.FistfulOfCards;

        /// <summary>
        /// Roman numeral for acts 1 to 3; any other number, e.g. 4 or 0, gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string ActINum {
            get {
                if (ActNumber == 1) {
                    return "I";
                }
                if (ActNumber == 2) {
                    return "II";
                }
                if (ActNumber == 3) {
                    return "III";
                }
                return "";
            }
        }

        /// <summary>
        /// Assigns every argument as given; attribute defaults take effect only when reading JSON.
        /// </summary>
        public GameStateCore(NarrativeLevel narrativeLevel, string pcName, string pcDescription,
                             Setting setting, string notes, int numTurn,
                             ImmutableArray<CardCore> cardList, ImmutableArray<StoryCharacterCore> storyCharacterList,
                             ImmutableArray<IHistoricalElement> history, int totalResourcesGeneratedPerTurn,
                             double planningMidUnitStrength, double avgUnitStrengthProxy,
                             string narrativeGoal, string narrativeGoalClarification,
                             int actStartTurn, int actNumber, ActProgress actProgress, ActTimeLeft actTimeLeft, GameStatus status,
                             int playerDomainSizeModifier) {
            NarrativeLevel = narrativeLevel;
            PCName = pcName;
            PCDescription = pcDescription;
            Setting = setting;
            Notes = notes;
            NumTurn = numTurn;
            CardList = cardList;
            StoryCharacterList = storyCharacterList;
            History = history;
            TotalResourcesGeneratedPerTurn = totalResourcesGeneratedPerTurn;
            PlanningMidUnitStrength = planningMidUnitStrength;
            AvgUnitStrengthProxy = avgUnitStrengthProxy;
            NarrativeGoal = narrativeGoal;
            NarrativeGoalClarification = narrativeGoalClarification;
            ActStartTurn = actStartTurn;
            ActNumber = actNumber;
            ActProgress = actProgress;
            ActTimeLeft = actTimeLeft;
            Status = status;
            PlayerDomainSizeModifier = playerDomainSizeModifier;
        }
    }
}
