/*
 * Adds no members to IGenerativeAsyncTaskHandler; it only gives this end-game event handler a type
 * of its own.
 */
namespace Telmetra.Thronedream.Model.EndGame
{
    interface IGenerateEndGameEventTaskHandler : IGenerativeAsyncTaskHandler
    {
    }
}
