// The namespace the enrichment task handlers import; none of them names a type of it.
namespace Telmetra.Thronedream.Utility.GameTasks;
