/*
 * Represents a year in the game's timeline as a comparable value type, with a sentinel for an
 * unknown year. Years are stored as integers where 1 is 1 CE and 0 is 1 BCE. Each instance also
 * keeps a CE/BCE display string, computed once in its constructor. Only Year is serialized, and
 * the string is rebuilt from it when Json.NET calls the int constructor.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Telmetra.Thronedream.Core;

public readonly struct ModelDate : IEquatable<ModelDate>, IComparable<ModelDate> {

    /// <summary>
    /// int.MinValue marks an unknown year, and its display string is null.
    /// </summary>
    public static readonly ModelDate Unknown = new ModelDate(int.MinValue);

    public readonly int Year;
    
    /// <summary>
    /// Derived from Year in each constructor; default(ModelDate) skips the constructors, so it has
    /// Year 0 and a null CE.
    /// </summary>
    [JsonIgnore]
    public readonly string CE;

    [JsonIgnore]
    public bool IsUnknown => Year == int.MinValue;

    [JsonConstructor]
    public ModelDate(int year) {
        Year = year;
        if (year == int.MinValue) {
            CE = null;
        }
        else {
            CE = ToCENotation(year);
        }
    }

    /// <summary>
    /// Null or empty text gives Unknown; other text is parsed and then reformatted, so "800 ad"
    /// becomes Year 800 with CE "800 CE".
    /// </summary>
    public ModelDate(string yearCE) {
        if (string.IsNullOrEmpty(yearCE)) {
            Year = int.MinValue;
            CE = null;
        }
        else {
            Year = FromCENotation(yearCE);
            CE = ToCENotation(Year);
        }
    }

    /// <summary>
    /// Returns null for Unknown.
    /// </summary>
    public override string ToString() {
        return CE;
    }

    public override bool Equals(object obj) {
        if (obj is ModelDate other) {
            return Year == other.Year;
        }
        return false;
    }

    public override int GetHashCode() {
        return Year.GetHashCode();
    }

    public bool Equals(ModelDate other) {
        return Year == other.Year;
    }

    /// <summary>
    /// Orders Unknown before every known year, since int.MinValue is the smallest int; the
    /// relational operators below treat it differently.
    /// </summary>
    public int CompareTo(ModelDate other) {
        return Year.CompareTo(other.Year);
    }

    /// <summary>
    /// Unknown stays Unknown instead of shifting the sentinel; known years shift plainly, e.g. 100
    /// CE + 50 gives 150 CE.
    /// </summary>
    public static ModelDate operator +(ModelDate date, int years) {
        if (date.IsUnknown) {
            return Unknown;
        }
        return new ModelDate(date.Year + years);
    }

    public static ModelDate operator -(ModelDate date, int years) {
        if (date.IsUnknown) {
            return Unknown;
        }
        return new ModelDate(date.Year - years);
    }

    /// <summary>
    /// Plain year difference, e.g. 1200 CE minus 1150 CE gives 50.
    /// </summary>
    public static int operator -(ModelDate date1, ModelDate date2) {
        return date1.Year - date2.Year;
    }

    /// <summary>
    /// Any comparison involving Unknown is false, so for an unknown date both a &lt; b and a &gt;=
    /// b are false.
    /// </summary>
    public static bool operator <(ModelDate date1, ModelDate date2) {
        if (date1.IsUnknown || date2.IsUnknown) {
            return false;
        }
        return date1.Year < date2.Year;
    }

    public static bool operator >(ModelDate date1, ModelDate date2) {
        if (date1.IsUnknown || date2.IsUnknown) {
            return false;
        }
        return date1.Year > date2.Year;
    }

    public static bool operator <=(ModelDate date1, ModelDate date2) {
        if (date1.IsUnknown || date2.IsUnknown) {
            return false;
        }
        return date1.Year <= date2.Year;
    }

    public static bool operator >=(ModelDate date1, ModelDate date2) {
        if (date1.IsUnknown || date2.IsUnknown) {
            return false;
        }
        return date1.Year >= date2.Year;
    }

    /// <summary>
    /// Compares Year only, so two Unknown dates are equal even though they never compare as
    /// ordered.
    /// </summary>
    public static bool operator ==(ModelDate date1, ModelDate date2) {
        return date1.Year == date2.Year;
    }

    public static bool operator !=(ModelDate date1, ModelDate date2) {
        return date1.Year != date2.Year;
    }

    /// <summary>
    /// There is no year zero in output: Year 0 formats as "1 BCE" and -43 as "44 BCE".
    /// </summary>
    private static string ToCENotation(int year) {
        if (year < 1) {
            return string.Format("{0} BCE", 1 - year);
        }
        return string.Format("{0} CE", year);
    }

    /// <summary>
    /// Upper-cases the text first so suffixes match in any case. BCE is tested before CE because
    /// "BCE" also ends with "CE"; in the other order, "44 BCE" would reach the CE branch and fail
    /// to parse "44 B". Text without a suffix is read as a CE year, and AllowThousands lets "1,200
    /// CE" parse as 1200.
    /// </summary>
    private static int FromCENotation(string year) {
        year = year.ToUpperInvariant();
        if (year.EndsWith("BCE")) {
            if (year.StartsWith('-')) {
                return int.Parse(year.Substring(0, year.Length - 3).Trim(), NumberStyles.AllowThousands);
            }
            // Converts a BCE count to the stored year: "44 BCE" gives 1 - 44 = -43.
            return 1 - int.Parse(year.Substring(0, year.Length - 3).Trim(), NumberStyles.AllowThousands);
        }
        if (year.EndsWith("BC")) {
            if (year.StartsWith('-')) {
                return int.Parse(year.Substring(0, year.Length - 2).Trim(), NumberStyles.AllowThousands);
            }
            return 1 - int.Parse(year.Substring(0, year.Length - 2).Trim(), NumberStyles.AllowThousands);
        }
        if (year.EndsWith("CE") || year.EndsWith("AD")) {
            return int.Parse(year.Substring(0, year.Length - 2).Trim(), NumberStyles.AllowThousands);
        }
        return int.Parse(year.Trim(), NumberStyles.AllowThousands);
    }
}
