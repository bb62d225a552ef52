/*
 * Extension helpers for lists, sequences and dictionaries: finding the first matching index,
 * detecting duplicates, shuffling with Fisher-Yates, and inverting a dictionary. ToShuffled copies
 * its input before calling Shuffle, so only Shuffle changes a caller's list.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.Utility;

public static class CollectionExtensions
{
    public static int IndexOfFirst<T>(this IList<T> list, Func<T, bool> predicate)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (predicate(list[i]))
            {
                return i;
            }
        }
        return -1;
    }

    public static bool HasDuplicates<T>(this IList<T> list)
    {
        var set = new HashSet<T>();

        foreach (var item in list)
        {
            // Add returns false for an item already in the set, so the scan stops at the first
            // repeat under default equality; an empty list yields false.
            if (!set.Add(item))
            {
                return true;
            }
        }
        return false;
    }

    // Fisher-Yates Shuffle
    public static void Shuffle<T>(this IList<T> list, Random? rng = null)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        rng ??= new Random();

        int n = list.Count;
        while (n > 1)
        {
            n--;
            // k ranges over 0..n inclusive, so an element may swap with itself; for three items
            // the loop runs with n = 2 and then n = 1.
            int k = rng.Next(n + 1);
            (list[k], list[n]) = (list[n], list[k]);
        }
    }

    public static List<T> ToShuffled<T>(this IEnumerable<T> enumerable, Random? rng = null)
    {
        if (enumerable == null)
            throw new ArgumentNullException(nameof(enumerable));

        var list = new List<T>(enumerable);
        Shuffle(list, rng);
        return list;
    }

    public static Dictionary<TValue, TKey> ReverseDictionary<TKey, TValue>(this Dictionary<TKey, TValue> originalDict)
        where TKey : notnull
        where TValue : notnull
    {
        if (originalDict == null)
            throw new ArgumentNullException(nameof(originalDict));

        var reversedDict = new Dictionary<TValue, TKey>();
        foreach (var kvp in originalDict)
        {
            if (kvp.Value == null)
                throw new ArgumentException("Dictionary contains a null value which cannot be used as a key in the reversed dictionary.");

            // A value shared by two keys cannot map back to both, so the call aborts with no
            // partial result.
            if (reversedDict.ContainsKey(kvp.Value))
                throw new ArgumentException($"Duplicate value found: '{kvp.Value}'. Cannot create a reverse mapping with duplicate values.");

            reversedDict.Add(kvp.Value, kvp.Key);
        }
        return reversedDict;
    }
}
