using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Utility;

public static class StringExtensions
{
    /// <summary>The name with a lower case definite article: "the Iron Guard".</summary>
    public static string the(this string name)
    {
        return "the " + WithoutArticle(name);
    }

    /// <summary>The name with an upper case definite article: "The Iron Guard".</summary>
    public static string The(this string name)
    {
        return "The " + WithoutArticle(name);
    }

    public static string UpperFirst(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return char.ToUpperInvariant(text[0]) + text[1..];
    }

    /// <summary>Joins the items as "a, b and c", with the given conjunction before the last.</summary>
    public static string ToCommaSeparatedString(this IEnumerable<string> items, string conjunction)
    {
        var list = items.ToList();
        if (list.Count <= 1)
        {
            return string.Join("", list);
        }
        return string.Join(", ", list.Take(list.Count - 1)) + $" {conjunction} " + list[^1];
    }

    private static string WithoutArticle(string name)
    {
        return name.StartsWith("the ", StringComparison.OrdinalIgnoreCase) ? name[4..] : name;
    }
}
