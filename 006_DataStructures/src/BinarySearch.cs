using System;
using static System.Math;

namespace Telmetra.Utility;

public class BinarySearcher : IBinarySearcher
{
    /// <summary>
    /// Assumes f is monotonic over low..high inclusive. Returns the argument whose result is
    /// nearest target. An exact hit returns at once.
    /// </summary>
    public int BinarySearchClosest(Func<int, double> f, double target, int low, int high)
    {
        // Ensure that the search space is valid
        if (low > high)
            throw new ArgumentException("low must be less than or equal to high", nameof(low));

        var lowResult = f(low);
        // Direction comes from the two endpoints only. Equal endpoint results take the falling
        // branch.
        var risingFunction = lowResult < f(high);

        // Record the initial best closest result and its corresponding value
        var closestValue = low;
        // Distances are replaced only when strictly smaller, so on a tie the argument probed first
        // is kept.
        var minDistance = Abs(lowResult - target);

        while (low <= high)
        {
            // Written this way so low + high cannot overflow int. For example, low 2 and high 9
            // give mid 5.
            var mid = low + (high - low) / 2;
            var result = f(mid);

            // Calculate the distance between the function result and the target
            var currentDistance = Abs(result - target);

            // Update closestValue if the current distance is smaller
            if (currentDistance < minDistance)
            {
                minDistance = currentDistance;
                closestValue = mid;
            }

            // If the result is exactly the target, return the current mid
            if (result == target)
                return mid;

            // Adjust the search space
            if (risingFunction)
            {
                if (result < target) // Target is to the right
                    low = mid + 1;
                else // Target is to the left
                    high = mid - 1;
            }
            else
            {
                if (result > target) // Target is to the right
                    low = mid + 1;
                else // Target is to the left
                    high = mid - 1;
            }
        }

        // Return the value that produced the closest result
        return closestValue;
    }
}
