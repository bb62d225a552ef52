/*
 * Plans threat-card types per section with the same randomized backtracking search used for
 * planning cards, but some rules depend on turns. GetNextCardType passes numTurn when a new
 * section is planned, and position i is treated as turn numTurn + i. IsInvalid requires a
 * LocalCondition within every three cards, forbids a Unit on turns the PivotalTurnsIdentifier
 * marks as pivotal, and requires a LocalCondition on turn 2. The caller must keep the returned
 * sequence and random state for the next call.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>
/// This class determines the card type sequence for each threat section.
/// The type sequence is controlled with complex constraints to ensure desired
/// game play quality.
/// </summary>
internal class ThreatCardTypeSequencer
{
    private readonly IGameParameters GameParameters;
    private readonly IProbabilityService ProbabilityService;
    private readonly PivotalTurnsIdentifier PivotalTurnsIdentifier;

    private readonly FrozenDictionary<CardType, int> MaxCardTypes;
    private readonly ImmutableArray<double> Weights;
    private readonly ImmutableArray<CardType> CardTypes;
    
    public ThreatCardTypeSequencer(
        IGameParameters gameParameters,
        IProbabilityService probabilityService,
        PivotalTurnsIdentifier pivotalTurnsIdentifier)
    {
        // Null dependencies fail at construction rather than at the first planning call.
        GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
        ProbabilityService = probabilityService ?? throw new ArgumentNullException(nameof(probabilityService));
        PivotalTurnsIdentifier = pivotalTurnsIdentifier ?? throw new ArgumentNullException(nameof(pivotalTurnsIdentifier));

        // Each threat weight, truncated to int, caps that type's count per section, and the sum of
        // the caps sets the section length.
        MaxCardTypes = GameParameters
            .CardTypeWeightsBySource[CardSource.Threat]
            .Select(r => new KeyValuePair<CardType, int>(r.Element, (int)r.Weight))
            .ToFrozenDictionary();

        Weights = GameParameters
            .CardTypeWeightsBySource[CardSource.Threat]
            .Select(x => x.Weight)
            .ToImmutableArray();

        CardTypes = GameParameters
            .CardTypeWeightsBySource[CardSource.Threat]
            .Select(x => x.Element)
            .ToImmutableArray();
    }

    public (CardType, CardTypeSequence, ImmutableRandom) GetNextCardType(
        CardTypeSequence cardTypeSequence,
        ImmutableRandom random,
        int numTurn)
    {
        if (cardTypeSequence.NextIndex >= cardTypeSequence.Values.Length)
        {
            // Plan the next section from this turn: each card type appears up to its maximum count.
            var sequence = new CardType[MaxCardTypes.Values.Sum()];
            var cardTypeCounts = CardTypes.ToDictionary(t => t, _ => 0);
            (_, random) = PlanRemaining(
                random,
                sequence,
                0,
                cardTypeCounts,
                numTurn);
            cardTypeSequence = new CardTypeSequence(sequence.ToImmutableArray(), 0);
        }

        CardType cardType = cardTypeSequence.Values[cardTypeSequence.NextIndex];
        return (cardType, cardTypeSequence.WithNextIndex(cardTypeSequence.NextIndex + 1), random);
    }

    private (bool, ImmutableRandom) PlanRemaining(
        ImmutableRandom random,
        CardType[] sequence,
        int nextIndex,
        Dictionary<CardType, int> cardTypeCounts,
        int turnOfIndexZero)
    {
        // Per-level copies let this position discard rejected candidates without changing the
        // caller's choices; the two lists stay parallel because the same index is removed from
        // both.
        var weights = Weights.ToList();
        var types = CardTypes.ToList();

        while (types.Count > 0)
        {
            int weightIndex = ProbabilityService.WeightedOutcomeDefaultFirst(
                weights,
                random.NextDouble(ref random));
            CardType cardType = types[weightIndex];
            // The candidate is written before the check because IsInvalid inspects the array up to
            // nextIndex.
            sequence[nextIndex] = cardType;
            if (cardTypeCounts[cardType] < MaxCardTypes[cardType]
                && !IsInvalid(sequence, nextIndex, turnOfIndexZero))
            {
                if (nextIndex == sequence.Length - 1)
                {
                    return (true, random);
                }

                // The count is raised before recursing so later positions respect the cap, and it
                // is undone below if the rest of the section cannot be completed.
                cardTypeCounts[cardType] += 1;
                bool wasValid;
                (wasValid, random) = PlanRemaining(
                    random,
                    sequence,
                    nextIndex + 1,
                    cardTypeCounts,
                    turnOfIndexZero);
                if (wasValid)
                {
                    return (true, random);
                }

                cardTypeCounts[cardType] -= 1;
            }

            // To avoid trying the same card type on a second attempt (which will fail),
            // remove its weight and type.
            weights.RemoveAt(weightIndex);
            types.RemoveAt(weightIndex);
        }

        return (false, random);
    }

    private bool IsInvalid(
        CardType[] sequence,
        int fromIndex,
        int turnOfIndexZero)
    {
        // The window of three ending at fromIndex must hold a LocalCondition. At index 0 that
        // window is just that cell, so the first card of every section is a LocalCondition.
        if (CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.LocalCondition) == 0)
        {
            return true;
        }

        // Unlike the window checks, the turn rules rescan the whole prefix on every call. With
        // numTurn 1, index 1 is turn 2 and must be a LocalCondition, and any index whose turn is
        // pivotal must not be a Unit.
        for (int iSeq = 0; iSeq <= fromIndex; iSeq++)
        {
            int turn = turnOfIndexZero + iSeq;

            if (PivotalTurnsIdentifier.IsPivotalThreatTurn(turn)
                && sequence[iSeq] == CardType.Unit)
            {
                return true;
            }
            else if (turn == 2
                && sequence[iSeq] != CardType.LocalCondition)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts cardType in the runLength cells ending at firstIndex, stopping below index zero, so
    /// the window never crosses into the previous section.
    /// </summary>
    private static int CountNumCardTypesReverse(
        CardType[] array,
        int firstIndex,
        int runLength,
        CardType cardType)
    {
        int count = 0;
        for (int i = firstIndex; i > firstIndex - runLength ; i--)
        {
            if (i == -1)
            {
                break;
            }
            
            if (array[i] == cardType)
            {
                count += 1;
            }
        }

        return count;
    }
}
