/*
 * Contract for player actions: each gives a readable text built from the current state and
 * services.
 */
namespace Telmetra.Thronedream.Model
{
    public interface IGameAction
    {
        string ToString(GameState state, IServiceProvider serviceProvider);
    }
}
