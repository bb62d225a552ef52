/*
 * Story entry recording that a location was repaired. It stores the location ID and turn and looks
 * the location up in the given state when GetDetails runs. It returns the board-change line
 * "<name> rose anew." with the location's image.
 */
using System;
using System.Collections.Generic;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Story
{
    class LocationRepairedStoryElement : IStoryElement
    {
        public int LocationID { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side-small";
        /// <summary>
        /// The location is the only card reported. No secondary cards or characters are listed.
        /// </summary>
        [JsonIgnore]
        public int PrimaryCardID => LocationID;
        [JsonIgnore]
        public System.Collections.Generic.IReadOnlyList<int> SecondaryCards => Array.Empty<int>();
        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();
        public LocationRepairedStoryElement(int locationID, int turnNumber)
        {
            LocationID = locationID;
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();

            // The name and image are read at display time from the state passed in, so they
            // reflect that state rather than the recorded turn.
            Card location = cardService.GetCard(state, LocationID);

            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, location.ImageID);

            return (StoryElementType.BoardChange, $"{location.Name} rose anew.", imagePath);
        }
    }
}
