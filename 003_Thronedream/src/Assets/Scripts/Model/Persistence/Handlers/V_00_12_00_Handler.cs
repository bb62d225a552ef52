/*
 * Upgrades a 0.12.0 save to 0.13.0 by adding IsStoryMode set to true.
 */
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_12_00_Handler : IVersionHandler
    {
        public Version SourceVersion => new Version(0, 12, 0);
        public Version TargetVersion => new Version(0, 13, 0);

        public string Process(string json)
        {
            // Saves from before this flag existed are marked as story mode.
            return HandlerHelper.AddPropertyToAllStates(json, nameof(GameState.IsStoryMode), true);

        }
    }
}
