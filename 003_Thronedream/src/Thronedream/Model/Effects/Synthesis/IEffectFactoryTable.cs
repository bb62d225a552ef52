using System.Collections.Immutable;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Effects.Synthesis;

/// <summary>
/// Provides sets of weighted effect factories for an effect location on a card.
/// </summary>
internal interface IEffectFactoryTable
{
    /// <summary>
    /// Returns the factories for the location, each with its selection weight.
    /// </summary>
    ImmutableArray<Weighted<IEffectFactory>> GetWeightedEffectFactories(EffectLocation location);
}
