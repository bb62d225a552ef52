/*
 * Plans planning-card types one section at a time and hands them out one per call. GetNextCardType
 * replans once the cursor passes the end, then returns the type at the cursor along with a copy
 * whose cursor is advanced. PlanRemaining is a randomized depth-first search: it draws a weighted
 * type for each position and keeps it only if it is under its count cap and passes the IsInvalid
 * rules. It then recurses, and on a dead end it undoes the count and drops that type at this
 * position. The random state is threaded through and returned, so callers must keep the returned
 * instance.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Telmetra.Thronedream.Core;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>
/// This class determines the card type sequence for each planning section.
/// The type sequence is controlled with complex constraints to ensure desired
/// game play quality.
/// </summary>
internal class PlanningCardTypeSequencer(
    IGameParameters gameParameters,
    IProbabilityService probabilityService)
    : ICardTypeSequencer
{
    public readonly IGameParameters GameParameters = gameParameters;
    public readonly IProbabilityService ProbabilityService = probabilityService;    

    /// <summary>
    /// Each type's weight, truncated to int, is also its maximum count per section, so a weight of
    /// 2.7 allows two cards of that type.
    /// </summary>
    private readonly FrozenDictionary<CardType, int> MaxCardTypes = gameParameters
        .CardTypeWeightsBySource[CardSource.Planning]
        .Select(r => new KeyValuePair<CardType, int>(r.Element, (int)r.Weight))
        .ToFrozenDictionary();

    /// <summary>
    /// Weights and CardTypes are parallel arrays in the same source order, so an index drawn from
    /// the weights names the type at that index.
    /// </summary>
    private readonly ImmutableArray<double> Weights = gameParameters
        .CardTypeWeightsBySource[CardSource.Planning]
        .Select(x => x.Weight)
        .ToImmutableArray();

    private readonly ImmutableArray<CardType> CardTypes = gameParameters
        .CardTypeWeightsBySource[CardSource.Planning]
        .Select(x => x.Element)
        .ToImmutableArray();

    public (CardType, CardTypeSequence, ImmutableRandom) GetNextCardType(
        CardTypeSequence cardTypeSequence,
        ImmutableRandom random)
    {
        if (cardTypeSequence.NextIndex >= cardTypeSequence.Values.Length)
        {
            // Plan the next section: each card type appears up to its maximum count.
            var sequence = new CardType[MaxCardTypes.Values.Sum()];
            var cardTypeCounts = CardTypes.ToDictionary(t => t, _ => 0);
            (_, random) = PlanRemaining(
                random,
                sequence,
                0,
                cardTypeCounts);
            cardTypeSequence = new CardTypeSequence(sequence.ToImmutableArray(), 0);
        }

        CardType cardType = cardTypeSequence.Values[cardTypeSequence.NextIndex];
        return (cardType, cardTypeSequence.WithNextIndex(cardTypeSequence.NextIndex + 1), random);
    }

    private (bool, ImmutableRandom) PlanRemaining(
        ImmutableRandom random,
        CardType[] sequence,
        int nextIndex,
        Dictionary<CardType, int> cardTypeCounts)
    {
        // Fresh copies per level let this position drop rejected types without touching the
        // caller's candidates.
        var weights = Weights.ToList();
        var types = CardTypes.ToList();

        while (types.Count > 0)
        {
            int weightIndex = ProbabilityService.WeightedOutcomeDefaultFirst(
                weights,
                random.NextDouble(ref random));
            CardType cardType = types[weightIndex];
            // The candidate is written before validation because IsInvalid reads the array up to
            // nextIndex; a rejected slot is overwritten by the next attempt.
            sequence[nextIndex] = cardType;
            if (cardTypeCounts[cardType] < MaxCardTypes[cardType]
                && !IsInvalid(sequence, nextIndex))
            {
                if (nextIndex == sequence.Length - 1)
                {
                    return (true, random);
                }

                // The count is raised before recursing so deeper positions see this card against
                // the cap, and it is lowered again below if no completion exists from here.
                cardTypeCounts[cardType] += 1;
                bool wasValid;
                (wasValid, random) = PlanRemaining(
                    random,
                    sequence,
                    nextIndex + 1,
                    cardTypeCounts);
                if (wasValid)
                {
                    return (true, random);
                }

                cardTypeCounts[cardType] -= 1;
            }

            // To avoid trying the same card type on a second attempt (which will fail),
            // remove its weight and type.
            weights.RemoveAt(weightIndex);
            // Both lists drop the same index to stay parallel, whether the type broke its cap,
            // broke a rule, or had no completion below it.
            types.RemoveAt(weightIndex);
        }

        // Every candidate failed at this position, so the caller must try another type for the
        // previous position.
        return (false, random);
    }

    /// <summary>
    /// Checks only windows that end at fromIndex. Earlier windows were checked when their last card
    /// was placed, so validating the newest card keeps the whole prefix valid.
    /// </summary>
    private static bool IsInvalid(
        CardType[] sequence,
        int fromIndex)
    {
        // Within the last six cards there may be at most three Location, three Unit and two Action
        // cards. Within the last three there may be at most one Location, one Unit and one
        // Character, since the stricter three-card limits also apply.
        if (CountNumCardTypesReverse(
                sequence,
                fromIndex,
                6,
                CardType.Location) > 3
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                6,
                CardType.Unit) > 3
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                6,
                CardType.Action) > 2
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.Location) > 2
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.Unit) > 2
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.Character) > 1
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.Location) > 1
            || CountNumCardTypesReverse(
                sequence,
                fromIndex,
                3,
                CardType.Unit) > 1)
        {
            return true;
        }

        // The first three cards must all be of different types.
        if (fromIndex >= 2
            && (sequence[0] == sequence[1]
            || sequence[0] == sequence[2]
            || sequence[1] == sequence[2]))
        {
            return true;
        }

        // The first two cards must not be resource neutral, and one of them
        // must be a resource expenditure card.
        if (fromIndex >= 1
            && (sequence[0] == CardType.Action
            || sequence[1] == CardType.Action
            || (sequence[0] != CardType.Unit && sequence[1] != CardType.Unit)))
        {
            // An Action in slot 0 is only caught once slot 1 is placed; every slot 1 candidate
            // then fails, and the search returns to try another first card.
            return true;
        }

        // To guarantee resource expenditure and generation cards in every six cards.
        if ((fromIndex >= 5)
            && (CountNumCardTypesReverse(
                    sequence,
                fromIndex,
                    6,
                    CardType.Location) == 0
            || CountNumCardTypesReverse(
                    sequence,
                fromIndex,
                6,
                    CardType.Unit) == 0))
        {
            return true;
        }

        // Every twelve cards must include a resource neutral card.
        if (fromIndex >= 11 && CountNumCardTypesReverse(
                sequence,
                fromIndex,
                12,
                CardType.Action) == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts cardType among the runLength cells ending at firstIndex, stopping at index zero; with
    /// firstIndex 1 and runLength 3, only cells 1 and 0 are read. Windows therefore never reach
    /// into a previous section.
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
