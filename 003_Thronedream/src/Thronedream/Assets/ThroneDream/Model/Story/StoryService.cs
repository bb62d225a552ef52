/*
 * Builds an HTML story page from the game's story elements. GetStoryAsHtml loads five text
 * templates from the streaming assets folder and asks each element in state.Story for its text and
 * image path. It fills the template chosen by the element's DivClass, then pastes the concatenated
 * pieces into the page template. Two element types are defined here: plain text entries, and
 * card-based entries whose category, text and image come from the referenced card at render time.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;

namespace Telmetra.Thronedream.Model.Story
{
    internal class StoryService : IStoryService
    {
        private const string ImageFullTemplateFileName = "image-full-template.txt";
        private const string ImageSideTemplateFileName = "image-side-template.txt";
        private const string ImageSideSmallTemplateFileName = "image-side-small-template.txt";
        private const string TextOnlyTemplateFileName = "text-only-template.txt";
        private const string StoryFileTemplateFileName = "story-file-template.txt";

        private readonly IServiceProvider ServiceProvider;

        public StoryService(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

        public string GetStoryAsHtml(GameState state)
        {
            // Templates are read from disk on every call, and a missing file makes
            // File.ReadAllText throw.
            string imageFullTemplate = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, ImageFullTemplateFileName));
            string imageSideTemplate = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, ImageSideTemplateFileName));
            string imageSideSmallTemplate = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, ImageSideSmallTemplateFileName));
            string textOnlyTemplate = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, TextOnlyTemplateFileName));
            string storyFileTemplate = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, StoryFileTemplateFileName));

            StringBuilder divs = new StringBuilder();
            // Elements are rendered in the order state.Story yields them.
            foreach (IStoryElement storyElement in state.Story)
            {
                (StoryElementType elementType, string elementText, string imageFileName) = storyElement.GetDetails(state, this.ServiceProvider);

                // Placeholders are filled by plain string replacement: %IMAGESRC% takes the image
                // path and %TEXT% the element text, and the text-only template gets no image. A
                // DivClass other than the four listed throws NotImplementedException, which aborts
                // the whole page.
                string divHtml = storyElement.DivClass switch
                {
                    "image-full" => imageFullTemplate.Replace("%IMAGESRC%", imageFileName).Replace("%TEXT%", elementText),
                    "image-side" => imageSideTemplate.Replace("%IMAGESRC%", imageFileName).Replace("%TEXT%", elementText),
                    "image-side-small" => imageSideSmallTemplate.Replace("%IMAGESRC%", imageFileName).Replace("%TEXT%", elementText),
                    "text-only" => textOnlyTemplate.Replace("%TEXT%", elementText),
                    _ => throw new NotImplementedException()
                };

                divs = divs.Append(divHtml);
            }

            // All element markup is joined with no separator and placed at %DIVS% in the page
            // template.
            return storyFileTemplate.Replace("%DIVS%", divs.ToString());
        }
    }

    /// <summary>
    /// A story entry made of fixed text with no card behind it; only Text and TurnNumber are
    /// serialized, since the JsonIgnore members return constants.
    /// </summary>
    internal class TextStoryElement : IStoryElement
    {
        public string Text { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "text-only";

        [JsonIgnore]
        public int PrimaryCardID => -1;

        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => Array.Empty<int>();

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public TextStoryElement(string text, int turnNumber)
        {
            this.Text = text;
            this.TurnNumber = turnNumber;
        }

        /// <summary>
        /// The image path is null, and the text-only template this element is rendered with has no
        /// image slot.
        /// </summary>
        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            return (StoryElementType.Effect, this.Text, null);
        }
    }

    /// <summary>
    /// A story entry that points at a card by ID. Its category, text and image are looked up from
    /// the state passed to GetDetails each time, so they follow the card's data in that state.
    /// </summary>
    internal class ThreatStoryElement : IStoryElement
    {
        public int CardID { get; }
        public int TurnNumber { get; }

        public ImmutableArray<int> CardCharacters { get; private set; }
        public ImmutableArray<int> Characters { get; private set; }

        [JsonIgnore]
        public string DivClass => "image-side";

        [JsonIgnore]
        public int PrimaryCardID => this.CardID;

        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => this.CardCharacters;

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => this.Characters;

        public ThreatStoryElement(int cardID, int turnNumber, ImmutableArray<int> cardCharacters, ImmutableArray<int> characters)
        {
            this.CardID = cardID;
            this.TurnNumber = turnNumber;
            // A default ImmutableArray has no backing array and throws when enumerated or counted,
            // so CardCharacters, which backs SecondaryCards, is normalised to Empty.
            this.CardCharacters = cardCharacters.IsDefaultOrEmpty ? ImmutableArray<int>.Empty : cardCharacters;
            this.Characters = characters;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
            ILocationService locationService = serviceProvider.GetRequiredService<ILocationService>();

            Card card = cardService.GetCard(state, this.CardID);
            // Home location cards are Intro; otherwise player-owned cards are PlayerCard and all
            // others are Threat.
            StoryElementType elementType = locationService.IsHomeLocation(card) ? StoryElementType.Intro : (card.IsOwnedByPlayer ? StoryElementType.PlayerCard : StoryElementType.Threat);

            // Every listed card type uses its precipitating event, and any other type throws.
            string text = card.CardType switch
            {
                CardType.Action => card.PrecipitatingEvent,
                CardType.GlobalCondition => card.PrecipitatingEvent,
                CardType.LocalCondition => card.PrecipitatingEvent,
                CardType.Character => card.PrecipitatingEvent,
                CardType.Location => card.PrecipitatingEvent,
                CardType.Unit => card.PrecipitatingEvent,
                _ => throw new Exception($"Unexpected card type: {card.CardType}")
            };
            // The image path joins the user's image cache folder with the card's image ID.
            string imageFileName = Path.Combine(userDataParameters.ImageCacheFolder, card.ImageID);

            return (elementType, text, imageFileName);
        }

        /// <summary>
        /// Newtonsoft calls this after deserializing; it repeats the constructor's normalisation in
        /// case deserialization left CardCharacters default or empty.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (this.CardCharacters.IsDefaultOrEmpty)
            {
                this.CardCharacters = ImmutableArray<int>.Empty;
            }
        }
    }


}
