/*
 * Upgrades a 0.22.0 save to 0.23.0 by moving Difficulty onto a wider scale: 1 becomes 2, 2 becomes
 * 4, and any other value is kept.
 */
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_22_00_Handler : IVersionHandler
    {
        public Version SourceVersion => new Version(0, 22, 0);
        public Version TargetVersion => new Version(0, 23, 0);

        public string Process(string json)
        {
            // The top-level value decides the remapping. A missing Difficulty reads as 0 and the
            // JSON is returned unchanged.
            int oldValue = JsonHelper.GetPropertyValue(json, nameof(GameState.Difficulty), 0);
            if(oldValue == 1)
            {
                return HandlerHelper.ReplacePropertyInAllStates(json, nameof(GameState.Difficulty), 2);
            }
            else if(oldValue == 2)
            {
                return HandlerHelper.ReplacePropertyInAllStates(json, nameof(GameState.Difficulty), 4);
            }
            else return json;
        }
    }
}
