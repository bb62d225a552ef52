/*
 * Story entry recording that a character vanished near an enemy unit. It keeps both card IDs and
 * the turn, looks both cards up in the given state when GetDetails runs, and returns a
 * board-change sentence with the character's image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Story
{
    class CharacterCapturedStoryElement : IStoryElement
    {
        public int CharacterID { get; }
        public int EnemyUnitID { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side-small";

        /// <summary>
        /// Only the character is reported as the primary card. The enemy unit appears in the text
        /// but is not listed in SecondaryCards.
        /// </summary>
        [JsonIgnore]
        public int PrimaryCardID => CharacterID;

        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => Array.Empty<int>();

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public CharacterCapturedStoryElement(int characterID, int enemyUnitID, int turnNumber)
        {
            CharacterID = characterID;
            EnemyUnitID = enemyUnitID;
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();

            Card character = cardService.GetCard(state, CharacterID);
            Card enemyUnit = cardService.GetCard(state, EnemyUnitID);

            // Example: character "Tam" and enemy unit "Red Host" give "Tam disappeared. They were
            // last seen in the proximity of the Red Host." The names are read from the state
            // passed in, since only the IDs are stored.
            string text = $"{character.Name} disappeared. They were last seen in the proximity of the {enemyUnit.Name}.";
            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, character.ImageID);

            return (StoryElementType.BoardChange, text, imagePath);
        }
    }
}
