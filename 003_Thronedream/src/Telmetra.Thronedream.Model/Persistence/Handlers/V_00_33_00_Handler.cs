/*
 * Upgrades saved-game JSON from 0.33.0 to 0.34.0 by running three transforms in sequence, each
 * taking and returning the whole string. It adds an Act property to all states and computes
 * ThreatValue and ThreatTurn from the turn number and difficulty. When Step is 21, it moves the
 * drafting task state into GenerateInitialHandTaskState. Every transform reserializes without
 * formatting, so the original whitespace is not kept.
 */
using System;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Acts.Goals;
using Newtonsoft.Json.Linq;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_33_00_Handler : IVersionHandler
    {
        private readonly IGameParameters GameParameters;
        public Version SourceVersion => new Version(0, 33, 0);
        public Version TargetVersion => new Version(0, 34, 0);

        public V_00_33_00_Handler(IGameParameters gameParameters)
        {
            GameParameters = gameParameters
                ?? throw new ArgumentNullException(nameof(gameParameters));
        }

        public string Process(string json)
        {
            json = AddAct(json);
            json = AddThreatValueAndThreatTurn(json);
            json = HandleDraftingInitialHandTaskChange(json);
            return json;
        }

        private static string AddAct(string json)
        {
            var actType = new Act(3, 1, 42, "Expand your power and influence", "", "", null,
                 new ExpandDomainActGoal(1, 0, 12));
            // HandlerHelper applies the same Act object to every state in the JSON.
            return HandlerHelper.AddPropertyToAllStates(json, "Act", actType, true);
        }

        private string AddThreatValueAndThreatTurn(string inputJson)
        {
            JObject obj = JObject.Parse(inputJson);

            int numTurn = (int)obj["NumTurn"];
            int difficulty = (int)obj["Difficulty"];

            // Difficulty is used directly as the index into both per-difficulty tables.
            double baseValue = GameParameters.ThreatValue_Base_ByDifficulty[difficulty];
            double commonRatio = GameParameters.ThreatValue_CommonRatioPerTurn_ByDifficulty[difficulty];

            // Growth is geometric from turn 1, which yields the base value itself. Base 10 and
            // ratio 1.1 at turn 3 give 10 * 1.1^2 = 12.1.
            double value = baseValue * Math.Pow(commonRatio, numTurn - 1);

            obj["ThreatValue"] = value;
            obj["ThreatTurn"] = numTurn;

            // We convert back to a string. This works because the intent of the handler is to add new elements as needed,
            // not to preserve the format of the incoming string.
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string HandleDraftingInitialHandTaskChange(string json)
        {
            // Blank input is passed through untouched instead of being parsed.
            if (string.IsNullOrWhiteSpace(json))
            {
                return json;
            }

            var obj = JObject.Parse(json);

            // The nullable cast makes a missing Step give null, so the condition below fails
            // rather than throwing.
            var step = (int?)obj["Step"];
            var draftPlanningCardsTaskState = obj["DraftPlanningCardsTaskState"];

            if (step == 21 && draftPlanningCardsTaskState != null)
            {
                // A deep copy is stored so the new property shares no tokens with the old one. The
                // old key is then set to an explicit JSON null rather than removed.
                obj["GenerateInitialHandTaskState"] = draftPlanningCardsTaskState.DeepClone();
                obj["DraftPlanningCardsTaskState"] = JValue.CreateNull();
            }

            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
