/*
 * Upgrades a 0.5.0 save to 0.6.0 by writing the target Version and an empty StoryCharacters list
 * through HandlerHelper.AddPropertyToAllStates.
 */
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using Telmetra.Thronedream.Model.Characters;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_05_00_Handler : IVersionHandler
    {
        /// <summary>
        /// The loader keys handlers by SourceVersion, so this value decides which saves reach
        /// Process.
        /// </summary>
        public Version SourceVersion => new Version(0, 5, 0);
        public Version TargetVersion => new Version(0, 6, 0);

        public string Process(string json)
        {
            //Add the version.
            json = HandlerHelper.AddPropertyToAllStates(json, nameof(GameState.Version), TargetVersion);

            // Add StoryCharacters with default empty list
            json = HandlerHelper.AddPropertyToAllStates(json, nameof(GameState.StoryCharacters), new List<StoryCharacter>());
            return json;
        }
    }
}
