/*
 * Renders a game's story as a single HTML string.
 */
namespace Telmetra.Thronedream.Model.Story
{
    interface IStoryService
    {
        string GetStoryAsHtml(GameState state);
    }
}
