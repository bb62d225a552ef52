/*
 * Adds no members to IGenerativeAsyncTaskHandler; it only gives this initial-position handler a
 * type of its own.
 */
namespace Telmetra.Thronedream.Model.Enrichment
{
    interface IGenerateInitialPositionTaskHandler : IGenerativeAsyncTaskHandler
    {
    }
}
