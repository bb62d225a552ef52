/*
 * A persistent min-heap in which an element is re-prioritized by pushing it again; superseded
 * nodes stay in the heap and are skipped later. LastOperations records each element's latest push
 * priority, or that it was popped, and a node is live only while that record is a push of equal
 * priority. PushUpdate adds a node and updates the record. Pop discards non-live nodes from the
 * top, returns the first live one, marks it popped and trims again, so the returned queue begins
 * at a live node. New nodes are built along one path and the rest is shared with the previous
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Utility;

/// <summary>
/// Internally Immutable Minimum Binary Heap
/// </summary>
public class ImmutableUpdateablePriorityQueue<TElement, TPriority> where TElement : notnull
{
    private readonly IComparer<TPriority> PriorityComparer;
    /// <summary>
    /// Every element with a node in the heap has an entry here, since PushUpdate records it before
    /// pushing, so the indexer lookups in Pop find it.
    /// </summary>
    private readonly ImmutableDictionary<TElement, LastOperation> LastOperations;
    private readonly Node? Root;

    public bool IsEmpty => Root == null;

    private readonly struct LastOperation
    {
        public readonly TPriority Priority;
        public readonly bool IsPush;

        public LastOperation(TPriority priority, bool isPush) { Priority = priority; IsPush = isPush; }
    }

    public ImmutableUpdateablePriorityQueue()
    {
        PriorityComparer = Comparer<TPriority>.Default;
        LastOperations = ImmutableDictionary<TElement, LastOperation>.Empty;
    }

    public ImmutableUpdateablePriorityQueue(IComparer<TPriority> priorityComparer)
    {
        PriorityComparer = priorityComparer ?? throw new ArgumentNullException(nameof(priorityComparer));
        LastOperations = ImmutableDictionary<TElement, LastOperation>.Empty;
    }

    public ImmutableUpdateablePriorityQueue(Comparison<TPriority> priorityComparison)
    {
        PriorityComparer = Comparer<TPriority>.Create(priorityComparison);
        LastOperations = ImmutableDictionary<TElement, LastOperation>.Empty;
    }

    private ImmutableUpdateablePriorityQueue(IComparer<TPriority> priorityComparer, ImmutableDictionary<TElement, LastOperation> lastOperations, Node? root)
    {
        PriorityComparer = priorityComparer;
        LastOperations = lastOperations;
        Root = root;
    }

    public ImmutableUpdateablePriorityQueue<TElement, TPriority> PushUpdate(TElement element, TPriority priority)
    {
        // Repeating the latest push at an equal priority returns the same queue instead of adding
        // a second live node; a different priority makes the older node non-live.
        if (LastOperations.TryGetValue(element, out var lastOperation) &&
            lastOperation.IsPush &&
            PriorityComparer.Compare(lastOperation.Priority, priority) == 0)
            return this; //found that last operation was also a push of equal priority

        var lastOperations = LastOperations.SetItem(element, new LastOperation(priority, isPush: true));
        var root = Push(Root, element, priority);
        return new ImmutableUpdateablePriorityQueue<TElement, TPriority>(PriorityComparer, lastOperations, root);
    }

    public (TElement Element, TPriority Priority, ImmutableUpdateablePriorityQueue<TElement, TPriority>) Pop()
    {
        //find the first unique node
        var node = Root;
        TElement element;
        TPriority priority;
        while (true)
        {
            // Only non-live nodes were left, so default values are returned; when records exist, a
            // fresh queue drops them along with the heap.
            if (node == null) //only duplicate nodes remaining
                return (default!, default!, LastOperations.Count == 0 ? this : new ImmutableUpdateablePriorityQueue<TElement, TPriority>(PriorityComparer));
            element = node.Element;
            priority = node.Priority;
            node = Pop(node);

            var lastOperation = LastOperations[element];
            if (lastOperation.IsPush && PriorityComparer.Compare(lastOperation.Priority, priority) == 0)
            {
                break; //found unique node;
            }
        }

        // Marking the element popped makes its other nodes non-live: after pushes at 2, 7 and 2,
        // both nodes at 2 match the record, and this line lets the second one be skipped.
        var lastOperations = LastOperations.SetItem(element, new LastOperation(default!, isPush: false));

        // The second pass uses the updated records, so the returned queue's root is live or the
        // queue has no nodes.
        while (true)
        {
            if (node == null) //no more nodes
                return (element, priority, new ImmutableUpdateablePriorityQueue<TElement, TPriority>(PriorityComparer, lastOperations, null));

            var lastOperation = lastOperations[node.Element];
            if (lastOperation.IsPush && PriorityComparer.Compare(lastOperation.Priority, node.Priority) == 0)
                break;

            node = Pop(node);
        }
        return (element, priority, new ImmutableUpdateablePriorityQueue<TElement, TPriority>(PriorityComparer, lastOperations, node));
    }

    /// <summary>
    /// Returns the subtree without its root: the left child, kept at a priority no greater than the
    /// right one, moves up, its subtree is popped recursively, and the rest is re-paired with the
    /// unchanged right subtree. A leaf yields null.
    /// </summary>
    private Node? Pop(Node node)
    {
        if (node.Left == null)
        {
            return null;
        }

        //left child must exist because node isn't a leaf
        var left = Pop(node.Left);
        var right = node.Right;

        if (left == null)
        {
            //if left child is a leaf, promote the right child
            left = right;
            right = null;
        }
        else if (right != null && PriorityComparer.Compare(left.Priority, right.Priority) > 0)
        {
            //swap the left and right child so that left child has highest priority
            (left, right) = (right, left);
        }

        return new Node(node.Left.Element, node.Left.Priority, left, right);
    }

    private Node Push(Node? parent, TElement element, TPriority priority)
    {
        if (parent == null)
        {
            return new Node(element, priority, null, null);
        }

        //swap the element and parent element if the pushed element has higher priority than the parent.
        TElement thisElement = parent.Element;
        TPriority thisPriority = parent.Priority;
        // Only a strictly smaller priority takes the parent's place, so equal priorities sink
        // below older entries. The displaced entry continues down; for example, pushing 3 under a
        // root of 5 makes 3 the root and sends 5 down.
        if (PriorityComparer.Compare(priority, parent.Priority) < 0)
        {
            thisElement = element;
            thisPriority = priority;
            element = parent.Element;
            priority = parent.Priority;
        }

        var leftChild = parent.Left;
        var rightChild = parent.Right;
        int leftCount = parent.Left?.Count ?? 0;
        int rightCount = parent.Right?.Count ?? 0;

        // Each push goes into the subtree with fewer nodes, left on ties, to keep the depth low.
        if (leftCount <= rightCount)
        {
            //pick left node push element down left branch
            leftChild = Push(leftChild, element, priority);
        }
        else
        {
            //pick right node push element down right branch
            rightChild = Push(rightChild, element, priority);
        }

        //mantain heap invariant by swapping left and right nodes if left priority is greater than right priority.
        if (rightChild != null && PriorityComparer.Compare(leftChild!.Priority, rightChild.Priority) > 0)
        {
            (leftChild, rightChild) = (rightChild, leftChild);
        }

        return new Node(thisElement, thisPriority, leftChild, rightChild);
    }

    private class Node
    {
        public readonly TElement Element;
        public readonly TPriority Priority;
        public readonly Node? Left;
        public readonly Node? Right;
        public readonly int Count;

        public Node(TElement element, TPriority priority, Node? left, Node? right)
        {
            // Null elements or priorities are rejected; Count caches the subtree size that Push
            // compares when picking a branch.
            Element = element ?? throw new ArgumentNullException(nameof(element));
            Priority = priority ?? throw new ArgumentNullException(nameof(priority));
            Left = left;
            Right = right;

            Count = 1 + (left != null ? left.Count : 0) + (right != null ? right.Count : 0);
        }
    }

}
