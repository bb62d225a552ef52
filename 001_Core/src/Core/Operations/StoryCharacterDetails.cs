/*
 * Holds a story character's name, description and image URL. All three are readonly and set once
 * by the constructor.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class StoryCharacterDetails {

        public readonly string Name;
        public readonly string Description;
        public readonly string ImageURL;

        public StoryCharacterDetails(string name, string description, string imageURL) {
            Name = name;
            Description = description;
            ImageURL = imageURL;
        }

    }
}
