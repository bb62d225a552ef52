/*
 * Tests the utility structures. Both immutable priority queues are covered: ordering, a custom
 * comparison, and replacing an element's priority. Also tested are a binary search for the
 * argument whose value comes closest to a target, and ModelDate, which parses era notations,
 * counts years without a year zero, and compares or adds to unknown dates.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Utility;
using Xunit;

namespace Thronedream.Tests;

public class DataStructuresTests
{
    [Fact]
    public void PriorityQueuePopsInPriorityOrderAndStaysImmutable()
    {
        var empty = new ImmutablePriorityQueue<string, int>();
        // The items are pushed out of order, so popping must sort them. Each Push returns a new
        // queue, and the asserts after the loop check that both `empty` and `queue` are left
        // unchanged.
        var queue = empty.Push("c", 3).Push("a", 1).Push("d", 4).Push("b", 2).Push("e", 5);
        var popped = new List<string>();
        // The loop moves by swapping q for the result of Pop; `queue` keeps "a" at its head.
        for (var q = queue; !q.IsEmpty; q = q.Pop())
            popped.Add(q.Head);

        Assert.Equal(new[] { "a", "b", "c", "d", "e" }, popped);
        Assert.Equal("a", queue.Head);
        Assert.True(empty.IsEmpty);
        // Popping an empty plain queue throws; the updateable queue below returns a null element
        // instead.
        Assert.Throws<InvalidOperationException>(() => empty.Pop());
    }

    [Fact]
    public void PriorityQueueUsesTheGivenComparison()
    {
        // The comparison reverses integer order, so priority 9 comes out ahead of 1.
        var queue = new ImmutablePriorityQueue<string, int>((a, b) => b.CompareTo(a)).Push("low", 1).Push("high", 9);
        Assert.Equal("high", queue.Head);
    }

    [Fact]
    public void UpdateablePriorityQueueKeepsOnlyTheLastPushOfAnElement()
    {
        // "a" is pushed twice, and its later priority 1 replaces 5. It comes first with priority
        // 1, and no copy with 5 remains, so three pops empty the queue.
        var queue = new ImmutableUpdateablePriorityQueue<string, int>()
            .PushUpdate("a", 5).PushUpdate("b", 3).PushUpdate("a", 1).PushUpdate("c", 4);

        var (first, firstPriority, rest) = queue.Pop();
        var (second, _, rest2) = rest.Pop();
        var (third, _, rest3) = rest2.Pop();

        Assert.Equal(("a", 1), (first, firstPriority));
        Assert.Equal("b", second);
        Assert.Equal("c", third);
        Assert.True(rest3.IsEmpty);
        Assert.Null(rest3.Pop().Element);
    }

    [Fact]
    public void BinarySearchFindsTheClosestArgumentOfRisingAndFallingFunctions()
    {
        var searcher = new BinarySearcher();
        // 7² = 49 and 8² = 64; 49 is closer to 50, so 7. Likewise 100 − x = 42.2 gives x = 57.8,
        // which rounds to the closest answer 58.
        Assert.Equal(7, searcher.BinarySearchClosest(x => x * x, 50, 0, 100));
        Assert.Equal(58, searcher.BinarySearchClosest(x => 100 - x, 42.2, 0, 100));
        // The target 1000 lies beyond the range, so the upper bound 100 is answered; a lower bound
        // above the upper one throws.
        Assert.Equal(100, searcher.BinarySearchClosest(x => x, 1000, 0, 100));
        Assert.Throws<ArgumentException>(() => searcher.BinarySearchClosest(x => x, 1, 5, 4));
    }

    [Fact]
    public void ModelDateParsesCommonEraNotationsAndComparesKnownDatesOnly()
    {
        // There is no year zero, so 1 BCE is year 0 and 44 BCE is year -43. BC is accepted on
        // input and written back as BCE.
        Assert.Equal(-43, new ModelDate("44 BC").Year);
        Assert.Equal("44 BCE", new ModelDate("44 BC").ToString());
        // A thousands comma and the AD suffix are both accepted.
        Assert.Equal(1066, new ModelDate("1,066 AD").Year);
        Assert.Equal(new ModelDate(1453), new ModelDate("1453"));
        Assert.Equal("1 BCE", new ModelDate(0).ToString());
        Assert.True(new ModelDate("44 BCE") < new ModelDate(1));
        Assert.Equal(10, new ModelDate(1010) - new ModelDate(1000));

        // A null string gives an unknown date. Comparisons with an unknown date are false in both
        // directions, and arithmetic on it stays unknown.
        Assert.True(new ModelDate((string)null).IsUnknown);
        Assert.False(ModelDate.Unknown < new ModelDate(1));
        Assert.False(ModelDate.Unknown >= new ModelDate(1));
        Assert.True((ModelDate.Unknown + 5).IsUnknown);
    }
}
