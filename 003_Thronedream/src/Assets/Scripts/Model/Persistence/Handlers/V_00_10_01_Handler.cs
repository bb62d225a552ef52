/*
 * Upgrades a 0.10.1 save to 0.11.0 by adding the Status property set to GameStatus.Default.
 */
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_10_01_Handler : IVersionHandler
    {
        /// <summary>
        /// This value is the dictionary key the loader uses to find this handler.
        /// </summary>
        public Version SourceVersion => new Version(0, 10, 1);
        public Version TargetVersion => new Version(0, 11, 0);

        public string Process(string json)
        {
            // Add status property with default value of 0
            return HandlerHelper.AddPropertyToAllStates(json, nameof(GameState.Status), GameStatus.Default);

        }
    }
}
