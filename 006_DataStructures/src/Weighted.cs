/*
 * Pairs an element with a double weight in a read-only value.
 */
namespace Telmetra.Utility;

public readonly struct Weighted<T>
{
    public readonly T Element;
    public readonly double Weight;

    public Weighted(T element, double weight)
    {
        Element = element;
        Weight = weight;
    }
}
