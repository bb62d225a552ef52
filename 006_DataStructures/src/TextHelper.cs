/*
 * Prefixes each line, split at \n, with indentation repeated level times; level 0 adds nothing.
 */
using System.Linq;

namespace Telmetra.Utility;

public static class TextHelper
{
    public static string Indent(string text, int level, string indentation)
    {
        var prefix = string.Concat(Enumerable.Repeat(indentation, level));
        return prefix + text.Replace("\n", "\n" + prefix);
    }
}
