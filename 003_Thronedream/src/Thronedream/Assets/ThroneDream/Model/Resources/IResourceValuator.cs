/*
 * Converts resources to a double value and back, either for one resource with an amount or for a
 * whole ResourceAmount.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Resources
{
    interface IResourceValuator
    {
        double Value(ResourceAmount resourceAmount);
        double Value(Resource resource, int amount);
        double ConvertToAmount(Resource resource, double value);
    }
}
