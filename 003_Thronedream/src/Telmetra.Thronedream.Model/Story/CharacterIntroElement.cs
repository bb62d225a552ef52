/*
 * Opening story entry introducing the player character. It stores only the turn and reads the
 * name, description and image ID straight from the game state on each GetDetails call. It reports
 * no primary, secondary or character cards.
 */
using System;
using System.Collections.Generic;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using Microsoft.Extensions.DependencyInjection;
using System.IO;

namespace Telmetra.Thronedream.Model.Story
{
    class CharacterIntroElement : IStoryElement
    {
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side";

        /// <summary>
        /// -1 marks that no card backs this entry. The image comes from the state's PC image ID
        /// instead.
        /// </summary>
        [JsonIgnore]
        public int PrimaryCardID => -1;

        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => Array.Empty<int>();

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public CharacterIntroElement(int turnNumber)
        {
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();

            string text = $"Our story's protagonist is {state.PCName}. {state.PCDescription}";
            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, state.PCImageID);

            return (StoryElementType.Intro, text, imagePath);
        }
    }
}
