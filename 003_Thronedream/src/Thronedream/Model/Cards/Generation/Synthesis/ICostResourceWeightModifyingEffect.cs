using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>An effect that increases the chance it is selected based on the required resource cost.</summary>
/// <remarks>Intended to support effects that provide alternative ways to obtain a resource or even replace it with another resource.</remarks>
internal interface ICostResourceWeightModifyingEffect : IEffect
{
    /// <summary>
    /// Multiplier on this effect's selection weight when its cost needs the given resource; higher
    /// values make selection likelier.
    /// </summary>
    double GetResourceWeightMultiplier(Resource resource);
}
