/*
 * Caches every value of the enum T once per type, in the order Enum.GetValues returns them.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Utility;

public static class EnumHelper<T>
{
    public static readonly ImmutableArray<T> Values = Enum.GetValues(typeof(T))
        .Cast<T>()
        .ToImmutableArray();
}
