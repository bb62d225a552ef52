using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Model.Acts;

internal class ActGeneration : IActGeneration
{
}
