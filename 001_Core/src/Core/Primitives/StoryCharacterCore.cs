/*
 * Holds a story character's name and description as an immutable pair.
 */
namespace Telmetra.Thronedream.Core {
    public class StoryCharacterCore {

        public readonly string Name;
        public readonly string Description;

        public StoryCharacterCore(string name, string description) {
            Name = name;
            Description = description;
        }

    }
}
