using System;
using System.Collections.Generic;

namespace Telmetra.Utility;

/// <summary>
/// Internally Immutable Minimum Binary Heap
/// </summary>
public class ImmutablePriorityQueue<TElement, TPriority>
{
    private readonly IComparer<TPriority> PriorityComparer;
    /// <summary>
    /// Push and Pop never modify this instance. They return a new queue that shares untouched
    /// subtrees. A null Root means the queue is empty.
    /// </summary>
    private readonly Node? Root;

    public bool IsEmpty => Root == null;
    /// <summary>
    /// The root holds the smallest priority. On an empty queue Head returns default instead of
    /// throwing.
    /// </summary>
    public TElement Head => Root != null ? Root.Element : default!;

    public ImmutablePriorityQueue() => PriorityComparer = Comparer<TPriority>.Default;
    public ImmutablePriorityQueue(IComparer<TPriority> priorityComparer) =>
        PriorityComparer = priorityComparer ?? throw new ArgumentNullException(nameof(priorityComparer));

    public ImmutablePriorityQueue(Comparison<TPriority> priorityComparison) =>
        PriorityComparer = Comparer<TPriority>.Create(priorityComparison);

    private ImmutablePriorityQueue(IComparer<TPriority> priorityComparer, Node? root)
    {
        PriorityComparer = priorityComparer;
        Root = root;
    }

    public ImmutablePriorityQueue<TElement, TPriority> Push(TElement element, TPriority priority)
    {
        var root = Push(Root, element, priority);
        return new ImmutablePriorityQueue<TElement, TPriority>(PriorityComparer, root);
    }

    public ImmutablePriorityQueue<TElement, TPriority> Pop()
    {
        if (Root == null)
            throw new InvalidOperationException("Queue is empty");

        var root = Pop(Root);
        return new ImmutablePriorityQueue<TElement, TPriority>(PriorityComparer, root);
    }

    /// <summary>
    /// Removes node's entry and returns the rebuilt subtree. A right child exists only when a left
    /// child does, so a missing Left marks a leaf. The left child always has the smaller priority,
    /// so it moves up.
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

        // The left child's entry takes this position, sitting above its own rebuilt subtree and
        // the right child.
        return new Node(node.Left.Element, node.Left.Priority, left, right);
    }

    /// <summary>
    /// If the new item is strictly smaller than the parent, the two trade places. The larger of
    /// them then descends into the branch with fewer nodes. Equal priorities never displace an
    /// existing node.
    /// </summary>
    private Node Push(Node? parent, TElement element, TPriority priority)
    {
        if (parent == null)
        {
            return new Node(element, priority, null, null);
        }

        //swap the element and parent element if the pushed element has higher priority than the parent.
        TElement thisElement = parent.Element;
        TPriority thisPriority = parent.Priority;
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

        // Ties go left. For example, counts of 2 and 2 send the item down the left branch.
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
            // Null elements and priorities are rejected, so neither can ever be queued.
            Element = element ?? throw new ArgumentNullException(nameof(element));
            Priority = priority ?? throw new ArgumentNullException(nameof(priority));
            Left = left;
            Right = right;

            // Count is the size of the subtree, which Push uses to choose the smaller branch.
            Count = 1 + (left != null ? left.Count : 0) + (right != null ? right.Count : 0);
        }
    }

}
