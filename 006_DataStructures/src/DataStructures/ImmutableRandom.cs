/*
 * A value-type pseudo-random generator whose draws return the advanced generator instead of
 * changing it, so callers must carry the returned instance forward; reusing an old one repeats its
 * numbers. Each draw goes through NextInternal, which forms the output from the current 64-bit
 * state and steps the state with a linear congruential update modulo 2^64. Jump skips ahead in
 * bulk, and Split spaces several generators along one sequence.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Immutable;

namespace Telmetra.Utility;

public readonly struct ImmutableRandom
{
    private const ulong Multiplier = 6364136223846793005UL;
    private const ulong Increment = 1442695040888963407UL;

    public static readonly ImmutableRandom Default = new ImmutableRandom(0);

    [JsonProperty("State")]
    private readonly ulong State;

    /// <summary>
    /// The cast sign-extends in the default unchecked context, so a seed of -1 sets all 64 state
    /// bits.
    /// </summary>
    public ImmutableRandom(int seed) : this((ulong)seed) { }

    [JsonConstructor]
    private ImmutableRandom([JsonProperty("State")] ulong seed) => State = seed;

    public override bool Equals(object? obj) => obj is ImmutableRandom random && random.State == State;

    public override int GetHashCode() => State.GetHashCode();

    //PCG-XSH-RR, (https://en.wikipedia.org/wiki/Permuted_congruential_generator)
    private void NextInternal(out uint randomValue, out ImmutableRandom nextRandom)
    {
        nextRandom = new ImmutableRandom(State * Multiplier + Increment);
        // The output comes from the old state, not the new one: the top five bits pick how far the
        // xor-shifted 32-bit value is rotated.
        uint xorShifted = (uint)(((State >> 18) ^ State) >> 27);
        uint rot = (uint)(State >> 59);
        randomValue = (xorShifted >> (int)rot) | (xorShifted << (int)((0 - rot) & 31));
    }

    /// <summary>Gets an integer from 0 to <see cref="int.MaxValue"/></summary>
    public int Next(out ImmutableRandom random)
    {
        NextInternal(out var randomValue, out random);
        return (int)(randomValue % int.MaxValue);
    }

    /// <see cref="Next(out ImmutableRandom)"/>
    public ImmutableRandom Next(out int randomValue)
    {
        NextInternal(out var random, out var nextRandom);
        randomValue = (int)(random % int.MaxValue);
        return nextRandom;
    }

    /// <summary>
    /// Gets an int between 0 and <paramref name="maxValue"/>
    /// </summary>
    public ImmutableRandom Next(int maxValue, out int randomValue)
    {
        if (maxValue < 0)
            throw new ArgumentOutOfRangeException(nameof(maxValue));
        if (maxValue == 0)
        {
            randomValue = 0;
            // A zero bound returns this same generator, so no step is consumed.
            return this;
        }
        randomValue = Next(out ImmutableRandom random) % maxValue;
        return random;
    }

    /// <see cref="Next(int, out int)"/>
    public int Next(int maxValue, out ImmutableRandom random)
    {
        int randomValue;
        random = Next(maxValue, out randomValue);
        return randomValue;
    }

    /// <returns> A double from 0-1 </returns>
    public ImmutableRandom NextDouble(out double randomValue)
    {
        NextInternal(out var random, out var nextRandom);
        // Dividing by 2^32 - 1 maps the uint range onto 0..1 with both ends reachable.
        randomValue = random / 4_294_967_295.0;
        return nextRandom;
    }

    /// <inheritdoc cref="NextDouble(out double)"/>
    public double NextDouble(out ImmutableRandom random)
    {
        double randomValue;
        random = NextDouble(out randomValue);
        return randomValue;
    }

    /// <summary>
    /// Advances the generator as if <see cref="Next(out ImmutableRandom)"/> was called <paramref name="n"/> times but in constant time
    /// </summary>
    /// <param name="n"> The number of times to advance </param>
    public ImmutableRandom Jump(ulong n)
    {
        ulong nMultiplier = 1;
        ulong nIncrement = 0;
        ulong lcgMultiplier = Multiplier;
        ulong lcgIncrement = Increment;
        // Square-and-multiply over the bits of n: the lcg pair holds the combined step for 2^k
        // single steps, and each set bit folds it into the total. For n = 2 the low bit is clear
        // and the pair becomes M², (M + 1)·I; the next bit then gives M²·s + M·I + I, which is two
        // single steps.
        while (n != 0)
        {
            //if next bit is positive
            if ((n & 1) != 0)
            {
                nMultiplier *= lcgMultiplier;
                nIncrement = (nIncrement * lcgMultiplier) + lcgIncrement;
            }

            //advance the counter by one step
            lcgIncrement = (lcgMultiplier + 1) * lcgIncrement;
            lcgMultiplier *= lcgMultiplier;
            n >>= 1;
        }

        return new ImmutableRandom(nMultiplier * State + nIncrement);
    }

    public ImmutableArray<ImmutableRandom> Split(int numGenerators, ulong jumpAhead = 1024)
    {
        if (numGenerators < 2)
            throw new ArgumentOutOfRangeException(nameof(numGenerators), "Must split into at least 2 generators");
        if (jumpAhead < 1)
            throw new ArgumentOutOfRangeException(nameof(jumpAhead), "Must jump ahead by at least 1 step");

        var buffer = new ImmutableRandom[numGenerators];
        var random = this;
        buffer[0] = random;
        for (int i = 1; i < numGenerators; i++)
        {
            // Each jump starts from the previous generator, so offsets add up: with the default
            // 1024 the first four generators sit 0, 1024, 3072 and 6144 steps ahead of this one.
            random = random.Jump(jumpAhead * (ulong)i);
            buffer[i] = random;
        }
        return buffer.ToImmutableArray();
    }
}
