/*
 * Upgrades a 0.13.1 save to 0.14.0 by adding NarrativeLevel, whose value depends on the save's
 * existing IsStoryMode flag.
 */
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_13_01_Handler : IVersionHandler
    {
        public Version SourceVersion => new Version(0, 13, 1);
        public Version TargetVersion => new Version(0, 14, 0);

        public string Process(string json)
        {
            // Only the top-level IsStoryMode is read. When it is missing, the default false
            // applies and the save gets NarrativeLevel.Novel, and true gives
            // NarrativeLevel.Default.
            if(JsonHelper.GetPropertyValue<bool>(json, nameof(GameState.IsStoryMode), false))
            {
                return HandlerHelper.AddPropertyToAllStates(
                    json,
                    nameof(GameState.NarrativeLevel),
                    NarrativeLevel.Default);
            }
            else
            {
                return HandlerHelper.AddPropertyToAllStates(
                    json,
                    nameof(GameState.NarrativeLevel),
                    NarrativeLevel.Novel);
            }
        }
    }
}
