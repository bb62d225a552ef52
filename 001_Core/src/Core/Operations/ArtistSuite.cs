/*
 * Identifies an image-generation model choice by an integer key into a fixed table of display
 * labels, with three preset choices, string parsing and value equality on that key.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Core.Operations;

public class ArtistSuite {

    /// <summary>
    /// Frozen because the table is built once and then only read; IsValid checks a key against it.
    /// </summary>
    public static readonly FrozenDictionary<int, string> Models = (new Dictionary<int, string>{
        {0, "SDXL - Low"},
        {1, "SDXL - Medium"},
        {2, "SDXL - Superior"},
        {3, "Flux.1 Schnell FP8"},
        {4, "Playground v2.5 - Low"},
        {5, "Playground v2.5 - Medium"},
        {6, "Playground v2.5 - Superior"},
        {7, "SDXL Lightning - Medium"},
        {8, "SDXL Lightning - Superior"}
    }).ToFrozenDictionary();


    public static readonly ArtistSuite Low = new ArtistSuite(8);

    public static readonly ArtistSuite Medium = new ArtistSuite(1);

    public static readonly ArtistSuite High = new ArtistSuite(2);

    public int Main { get; private set; }

    public bool IsValid => Models.ContainsKey(Main);

    /// <summary>
    /// Json.NET reads a suite through this constructor, so a suite is stored as its integer alone.
    /// </summary>
    [JsonConstructor]
    public ArtistSuite(int main) {
        Main = main;
    }

    /// <summary>
    /// Accepts any integer text and throws ArgumentException otherwise; e.g. "2" gives Main 2,
    /// while "42" is also accepted but leaves IsValid false.
    /// </summary>
    public ArtistSuite(string artistSuite) {
        if (!int.TryParse(artistSuite, out var main)) {
            throw new ArgumentException($"Invalid artist suite: {artistSuite}");
        }
        Main = main;
    }

    /// <summary>
    /// Writes the bare key, so the output parses back through the string constructor.
    /// </summary>
    public override string ToString() {
        return Main.ToString();
    }

    /// <summary>
    /// Suites with equal keys are equal, consistent with GetHashCode.
    /// </summary>
    public override bool Equals(object obj) {
        return obj is ArtistSuite other &&
               Main == other.Main;
    }

    public override int GetHashCode() {
        return HashCode.Combine(Main);
    }
}
