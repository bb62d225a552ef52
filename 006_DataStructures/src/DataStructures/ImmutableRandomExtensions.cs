namespace Telmetra.Utility;

/// <summary>The draws of <see cref="ImmutableRandom"/> that advance a generator passed by ref (a struct can't overload ref against out).</summary>
public static class ImmutableRandomExtensions
{
    /// <inheritdoc cref="ImmutableRandom.NextDouble(out double)"/>
    public static double NextDouble(this ImmutableRandom current, ref ImmutableRandom random) => current.NextDouble(out random);

    /// <inheritdoc cref="ImmutableRandom.Next(int, out int)"/>
    public static int Next(this ImmutableRandom current, int maxValue, ref ImmutableRandom random) => current.Next(maxValue, out random);
}
