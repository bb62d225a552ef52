/*
 * Holds a planned section of card types plus a cursor into it. The With methods return new
 * instances, and the empty Default makes a sequencer's first request plan a new section.
 */
using System.Collections.Immutable;

using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

public class CardTypeSequence
{
    public readonly ImmutableArray<CardType> Values;
    public readonly int NextIndex;

    public CardTypeSequence(ImmutableArray<CardType> values, int nextIndex)
    {
        Values = values;
        NextIndex = nextIndex;
    }

    public CardTypeSequence WithValues(ImmutableArray<CardType> values) => new(values, NextIndex);
    
    public CardTypeSequence WithNextIndex(int nextIndex) => new(Values, nextIndex);

    public static readonly CardTypeSequence Default = new(
        ImmutableArray<CardType>.Empty,
        0);
}
