/*
 * Story entry recording that a character left the player's inner circle. It stores the character
 * ID and turn and looks the card up in the given state when GetDetails runs. It returns a
 * board-change sentence naming the character and the player character, with the character's image.
 */
using System;
using System.Collections.Generic;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Story
{
    class CharacterRemovedLoyaltyStoryElement : IStoryElement
    {
        public int CharacterID { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side-small";
        [JsonIgnore]
        public int PrimaryCardID => CharacterID;
        [JsonIgnore]
        public System.Collections.Generic.IReadOnlyList<int> SecondaryCards => Array.Empty<int>();
        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public CharacterRemovedLoyaltyStoryElement(int characterID, int turnNumber)
        {
            CharacterID = characterID;
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();

            Card character = cardService.GetCard(state, CharacterID);

            // Example: character "Tam" and PCName "Aria" give "Tam left Aria's inner circle." Only
            // the ID is stored, so the name comes from the state passed in, not from the time the
            // entry was made.
            string text = $"{character.Name} left {state.PCName}'s inner circle.";
            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, character.ImageID);

            return (StoryElementType.BoardChange, text, imagePath);
        }
    }
}
