/*
 * Adds no members to IGenerativeAsyncTaskHandler; it only gives this handler a distinct type.
 */
namespace Telmetra.Thronedream.Model.Events
{
    interface IGenerateEventTaskHandler : IGenerativeAsyncTaskHandler
    {
    }
}
