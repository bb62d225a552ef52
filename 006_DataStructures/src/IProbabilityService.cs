using System.Collections.Generic;

namespace Telmetra.Utility;

public interface IProbabilityService
{
    /// <summary>
    /// Picks an index with probability proportional to its weight, from a uniform <paramref name="value"/> in [0, 1]
    /// (drawn from the game's <see cref="ImmutableRandom"/>). Negative weights count as zero; when no weight is positive, the first index.
    /// </summary>
    int WeightedOutcomeDefaultFirst(IReadOnlyList<double> weights, double value);
}
