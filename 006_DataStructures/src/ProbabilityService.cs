/*
 * Picks an index in proportion to the positive weights by walking their running total.
 */
using System.Collections.Generic;

namespace Telmetra.Utility;

public class ProbabilityService : IProbabilityService
{
    public int WeightedOutcomeDefaultFirst(IReadOnlyList<double> weights, double value)
    {
        double total = 0;
        foreach (var weight in weights)
            if (weight > 0) total += weight;
        if (total <= 0)
            return 0;

        // Weights [2, 0, 3] with value 0.5: total 5, target 2.5 is not below index 0's 2, so index
        // 2 (5) is returned.
        double target = value * total, cumulative = 0;
        int last = 0;
        for (int i = 0; i < weights.Count; i++)
        {
            if (weights[i] <= 0)
                continue;
            cumulative += weights[i];
            last = i;
            if (target < cumulative)
                return i;
        }
        // A value of 1 or more gives the last positive-weight index.
        return last;
    }
}
