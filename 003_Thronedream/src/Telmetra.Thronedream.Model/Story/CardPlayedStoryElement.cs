/*
 * Story entry for a played card. It stores card IDs and a turn, and turns them into a category, a
 * sentence and an image path only when GetDetails is called with the current state. The category
 * and sentence depend on whether the card is a home location, owned by the player, or neither. For
 * the player's cards they also depend on whether the card's dependency is a character.
 * Display-only properties are marked JsonIgnore, so only the IDs and the turn are serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Story
{
    class CardPlayedStoryElement : IStoryElement
    {
        public int CardID { get; }
        /// <summary>
        /// Card that the played card was put at or near. -1 means none, and then the
        /// LocalCondition, Location and Unit sentences cannot be built because they read its name.
        /// </summary>
        public int OtherCardID { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side";
        [JsonIgnore]
        public int PrimaryCardID => CardID;
        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => Array.Empty<int>();

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public CardPlayedStoryElement(int cardID, int otherCardID, int turnNumber)
        {
            CardID = cardID;
            OtherCardID = otherCardID;
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
            ILocationService locationService = serviceProvider.GetRequiredService<ILocationService>();

            Card card = cardService.GetCard(state, CardID);
            Card? destinationCard = OtherCardID == -1 ? null : cardService.GetCard(state, OtherCardID);

            // The home check comes first in both the category choice and the text choice, so a
            // home card is an Intro whoever owns it.
            bool isHome = locationService.IsHomeLocation(card);

            StoryElementType type;
            if (isHome)
            {
                type = StoryElementType.Intro;
            }
            else if (card.IsOwnedByPlayer)
            {
                type = StoryElementType.PlayerCard;
            }
            else
            {
                type = StoryElementType.Threat;
            }

            string text;
            if (isHome)
            {
                text = $"{state.PCName}'s home is {card.Name}. {card.FlavourText}";
            }
            else if(!card.IsOwnedByPlayer)
            {
                text = card.CardType switch
                {
                    CardType.Action => card.PrecipitatingEvent!,
                    CardType.GlobalCondition => card.PrecipitatingEvent!,
                    CardType.LocalCondition => card.PrecipitatingEvent!,
                    CardType.Unit => card.PrecipitatingEvent!,
                    CardType.Location => $"{state.PCName} acquired {card.Name}, near {destinationCard!.Name}: {card.FlavourText}",
                    _ => throw new Exception($"Unexpected card type: {card.CardType}")
                };
            }
            else
            {
                Card? dependency = null;
                // A dependency only counts when DependencyID is non-negative and the card it names
                // is a Character. Any other dependency is dropped, so the plain sentences are
                // used.
                if (card.DependencyID >= 0)
                {
                    dependency = cardService.GetCard(state, card.DependencyID);
                    if (dependency.CardType != CardType.Character)
                    {
                        dependency = null;
                    }
                }

                if (dependency == null)
                {
                    // Example: with PCName "Aria" and an Action named "Ambush" that has no
                    // character dependency, the text is "Aria took the following action: Ambush. "
                    // followed by its flavour text.
                    text = card.CardType switch
                    {
                        CardType.Action => $"{state.PCName} took the following action: {card.Name}. {card.FlavourText}",
                        CardType.Character => $"{card.Name} has entered {state.PCName}'s inner circle. {card.FlavourText}",
                        CardType.GlobalCondition => $"{state.PCName} established {card.Name}. {card.FlavourText}",
                        CardType.LocalCondition => $"{state.PCName} established {card.Name} at {destinationCard!.Name}. {card.FlavourText}",
                        CardType.Location => $"{state.PCName} acquired {card.Name}, near {destinationCard!.Name}. {card.FlavourText}",
                        CardType.Unit => $"{state.PCName} assembled {card.Name.the()} at {destinationCard!.Name}. {card.FlavourText}",
                        _ => throw new Exception($"Unexpected card type: {card.CardType}")
                    };
                }
                else
                {
                    // These are the same sentences with the dependency character's name worked in,
                    // e.g. "With the help of ..." for conditions, locations and units.
                    text = card.CardType switch
                    {
                        CardType.Action => $"{dependency.Name} and {state.PCName} took the following action: {card.Name}. {card.FlavourText}",
                        CardType.Character => $"{dependency.Name} brought {card.Name} into {state.PCName}'s inner circle. {card.FlavourText}",
                        CardType.GlobalCondition => $"With the help of {dependency.Name}, {state.PCName} established {card.Name}. {card.FlavourText}",
                        CardType.LocalCondition => $"With the help of {dependency.Name}, {state.PCName} established {card.Name} at {destinationCard!.Name}. {card.FlavourText}",
                        CardType.Location => $"With the help of {dependency.Name}, {state.PCName} acquired {card.Name}, near {destinationCard!.Name}. {card.FlavourText}",
                        CardType.Unit => $"With the help of {dependency.Name}, {state.PCName} assembled {card.Name.the()} at {destinationCard!.Name}. {card.FlavourText}",
                        _ => throw new Exception($"Unexpected card type: {card.CardType}")
                    };
                }
            }

            // The image comes from the played card, not from the destination or the dependency,
            // and is joined under the image cache folder.
            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, card.ImageID);

            return (type, text, imagePath);
        }
    }
}
