/*
 * Read-only name, description, image ID and card ID of a visible story element.
 */
namespace Telmetra.Thronedream.Model.Events
{
    public interface IVisibleStoryElement
    {
        string Name { get; }
        string Description { get; }
        string ImageID { get; }
        int CardID { get; }
    }
}
