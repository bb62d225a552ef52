/*
 * An immutable story character holding a name, description, image ID and a Saliency weight. It
 * acts as a visible story element tied to no card. ToCore keeps only the name and description, and
 * WithSaliency returns a copy with a new weight.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Characters
{
    public class StoryCharacter : IVisibleStoryElement
    {
        public string Name { get; }
        public string Description { get; }
        public string ImageID { get; }
        public readonly double Saliency;

        /// <summary>
        /// Always -1, since the element refers to no card.
        /// </summary>
        int IVisibleStoryElement.CardID => -1;

        public StoryCharacter( string name, string description, string imageID, double saliency )
        {
            this.Name = name;
            this.Description = description;
            this.ImageID = imageID;
            this.Saliency = saliency;
        }

        public Core.StoryCharacterCore ToCore()
        {
            return new Core.StoryCharacterCore(this.Name, this.Description);
        }

        public StoryCharacter WithSaliency( double saliency )
        {
            return new StoryCharacter(this.Name, this.Description, this.ImageID, saliency);
        }
    }
}
