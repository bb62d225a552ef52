/*
 * Anything that exposes the GameState that results from it.
 */
namespace Telmetra.Thronedream.Model.StateChanges
{
    public interface IStateChange
    {
        GameState PostChangeState { get; }
    }
}
