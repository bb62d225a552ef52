/*
 * Models a three-part version number that is built from its parts or parsed from dotted text,
 * compared part by part, and read from and written to JSON as that dotted text through the nested
 * converter. Parse fills any part not given with zero, so "1" and "1.0.0" are equal versions.
 * Equality, hashing and all six operators rest on the same major, minor, patch order.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Telmetra.Utility;

/// <summary>A game version, major.minor.patch, written to JSON as "0.34.0".</summary>
[JsonConverter(typeof(VersionJsonConverter))]
public sealed class Version : IComparable<Version>, IEquatable<Version>
{
    private readonly int Major;
    private readonly int Minor;
    private readonly int Patch;

    public Version(int major, int minor, int patch)
    {
        // Any negative part throws, so all three stored parts are zero or more.
        if (major < 0 || minor < 0 || patch < 0)
            throw new ArgumentOutOfRangeException(nameof(major), "Version numbers cannot be negative");
        Major = major;
        Minor = minor;
        Patch = patch;
    }

    public static Version Parse(string text)
    {
        var parts = text?.Trim().Split('.');
        if (parts == null || parts.Length is < 1 or > 3)
            throw new FormatException($"'{text}' is not a version (major.minor.patch)");
        var numbers = new int[3];
        for (int i = 0; i < parts.Length; i++)
        {
            // NumberStyles.None takes digits only, so a sign, an inner space or an empty part (as
            // in "1..2") fails; parts not given stay zero, so "2.5" becomes 2.5.0.
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
                throw new FormatException($"'{text}' is not a version (major.minor.patch)");
        }
        return new Version(numbers[0], numbers[1], numbers[2]);
    }

    /// <summary>True if this version is at least <paramref name="other"/> (or there is none); the patch number counts only if <paramref name="includePatch"/>.</summary>
    public bool IsGreaterOrEqual(Version other, bool includePatch) =>
        other is null || (includePatch ? CompareTo(other) : (Major, Minor).CompareTo((other.Major, other.Minor))) >= 0;

    /// <summary>
    /// Tuples compare part by part, so 0.34.0 is above 0.4.9 because 34 &gt; 4 decides before the
    /// patch is looked at; any version is above null.
    /// </summary>
    public int CompareTo(Version other) => other is null ? 1 : (Major, Minor, Patch).CompareTo((other.Major, other.Minor, other.Patch));

    public bool Equals(Version other) => other is not null && CompareTo(other) == 0;

    public override bool Equals(object obj) => obj is Version version && Equals(version);

    public override int GetHashCode() => HashCode.Combine(Major, Minor, Patch);

    public override string ToString() => $"{Major}.{Minor}.{Patch}";

    /// <summary>
    /// Lets the operators take null on either side: two nulls are equal and null is below any
    /// version.
    /// </summary>
    private static int Compare(Version a, Version b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);

    public static bool operator ==(Version a, Version b) => Compare(a, b) == 0;
    public static bool operator !=(Version a, Version b) => Compare(a, b) != 0;
    public static bool operator <(Version a, Version b) => Compare(a, b) < 0;
    public static bool operator >(Version a, Version b) => Compare(a, b) > 0;
    public static bool operator <=(Version a, Version b) => Compare(a, b) <= 0;
    public static bool operator >=(Version a, Version b) => Compare(a, b) >= 0;

    private sealed class VersionJsonConverter : JsonConverter<Version>
    {
        public override void WriteJson(JsonWriter writer, Version value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

        /// <summary>
        /// A JSON null gives null; any other token is turned into invariant text and parsed, so the
        /// number 1 reads as version 1.0.0.
        /// </summary>
        public override Version ReadJson(JsonReader reader, Type objectType, Version existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? null : Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
    }
}
