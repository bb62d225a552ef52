/*
 * Result holding a name, description, image URL, Setting and notes string. All five are readonly
 * fields assigned once in constructor order.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class InitialPosition {

        public readonly string Name;
        public readonly string Description;
        public readonly string ImageURL;
        public readonly Setting Setting;
        public readonly string Notes;

        public InitialPosition(string name, string description, string imageURL, Setting setting, string notes) {
            Name = name;
            Description = description;
            ImageURL = imageURL;
            Setting = setting;
            Notes = notes;
        }

    }
}
