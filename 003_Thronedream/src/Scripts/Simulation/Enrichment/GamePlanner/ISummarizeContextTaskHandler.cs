/*
 * Adds no members to IGenerativeAsyncTaskHandler; it only gives this context-summarising handler a
 * type of its own.
 */
namespace Telmetra.Thronedream.Model.Enrichment
{
    interface ISummarizeContextTaskHandler : IGenerativeAsyncTaskHandler
    {
    }
}
