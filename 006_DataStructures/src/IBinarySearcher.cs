/*
 * Binary search over int inputs low to high for f closest to target.
 */
using System;

namespace Telmetra.Utility;

public interface IBinarySearcher
{
    int BinarySearchClosest(Func<int, double> f, double target, int low, int high);
}
