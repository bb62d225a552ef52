/*
 * Adds no members to IGenerativeAsyncTaskHandler; it only gives this act handler a type of its
 * own.
 */
namespace Telmetra.Thronedream.Model.Acts
{
    interface IGenerateActTaskHandler : IGenerativeAsyncTaskHandler
    {
    }
}
