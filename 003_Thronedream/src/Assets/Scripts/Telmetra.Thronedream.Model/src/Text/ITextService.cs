/*
 * Resolves embeds in a piece of text against a GameState and returns the resulting text.
 */
namespace Telmetra.Thronedream.Model.Text
{
    interface ITextService
    {
        string HandleEmbeds(GameState state, string text);
    }
}
