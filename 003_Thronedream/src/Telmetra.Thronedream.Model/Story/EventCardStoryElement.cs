/*
 * Story entry for an event whose text and image are fixed when it is created. GetDetails needs no
 * card lookups and only joins the image ID onto the image cache folder. Related card IDs are
 * exposed as secondary cards, and a deserialization hook keeps that list usable when the saved
 * data lacks it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Story
{
    class EventCardStoryElement : IStoryElement
    {
        public string Text { get; }
        public string ImageID { get; }
        public int TurnNumber { get; }
        /// <summary>
        /// The private setter lets the hook replace a default array after deserialization.
        /// </summary>
        public ImmutableArray<int> RelatedCards { get; private set; }

        [JsonIgnore]
        public string DivClass => "image-side-small";

        [JsonIgnore]
        public int PrimaryCardID => -1;
        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => RelatedCards;

        public EventCardStoryElement(string text, string imageID, int turnNumber, ImmutableArray<int> relatedCards)
        {
            Text = text;
            ImageID = imageID;
            TurnNumber = turnNumber;
            RelatedCards = relatedCards;
        }

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();
        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();

            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, ImageID);

            return (StoryElementType.Event, Text, imagePath);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A default ImmutableArray throws when enumerated, so a missing value is swapped for
            // Empty. An already empty array is replaced with the same empty value.
            if (RelatedCards.IsDefaultOrEmpty)
            {
                RelatedCards = ImmutableArray<int>.Empty;
            }
        }
    }
}
