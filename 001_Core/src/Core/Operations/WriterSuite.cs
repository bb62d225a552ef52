/*
 * Describes a writer configuration as three integer model indices, Lead, Senior and Junior, each
 * meant to be a key of the Models table. It can be built from three ints, the constructor
 * Newtonsoft.Json uses, or parsed from the comma-separated string that ToString produces, so the
 * two round-trip. Instances compare by value, and the With methods return changed copies, leaving
 * the original untouched.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Core.Operations {

    public class WriterSuite {

        /// <summary>
        /// Maps model indices 0 to 3 to tier names. A frozen dictionary cannot change after
        /// creation, so IsValid always checks against this fixed set.
        /// </summary>
        public static readonly FrozenDictionary<int, string> Models = (new Dictionary<int, string>{
            {0, "Compact"},
            {1, "Standard"},
            {2, "Advanced"},
            {3, "Premium"}
        }).ToFrozenDictionary();

        /// <summary>
        /// Presets: Low is 1,0,0, Medium is 2,1,0 and High is 3,2,1. Each step up raises lead and
        /// senior by one tier, and only High raises the junior.
        /// </summary>
        public static readonly WriterSuite Low = new WriterSuite(1, 0, 0);

        public static readonly WriterSuite Medium = new WriterSuite(2, 1, 0);

        public static readonly WriterSuite High = new WriterSuite(3, 2, 1);

        public int Lead { get; private set; }

        public int Senior { get; private set; }

        public int Junior { get; private set; }

        /// <summary>
        /// True only when all three indices are keys of Models. For example, 3,2,1 is valid, while
        /// 4,0,0 is not because Models stops at 3.
        /// </summary>
        public bool IsValid => Models.ContainsKey(Lead) && Models.ContainsKey(Senior) && Models.ContainsKey(Junior);

        [JsonConstructor]
        public WriterSuite(int lead, int senior, int junior) {
            Lead = lead;
            Senior = senior;
            Junior = junior;
        }

        /// <summary>
        /// Parses text such as "2,1,0" into Lead 2, Senior 1 and Junior 0. Anything other than
        /// exactly three comma-separated integers, such as "2,1" or "2,x,0", throws
        /// ArgumentException. Range is not checked, so "9,9,9" parses and only IsValid reports it.
        /// </summary>
        public WriterSuite(string writerSuite) {
            var parts = writerSuite.Split(',');
            if (parts.Length != 3 || !int.TryParse(parts[0], out var lead) || !int.TryParse(parts[1], out var senior) || !int.TryParse(parts[2], out var junior)) {
                throw new ArgumentException($"Invalid writer suite: {writerSuite}");
            }
            Lead = lead;
            Senior = senior;
            Junior = junior;
        }

        public WriterSuite WithLead(int lead) {
            return new WriterSuite(lead, Senior, Junior);
        }

        public WriterSuite WithSenior(int senior) {
            return new WriterSuite(Lead, senior, Junior);
        }

        public WriterSuite WithJunior(int junior) {
            return new WriterSuite(Lead, Senior, junior);
        }

        /// <summary>
        /// Output matches the format the string constructor parses, so new
        /// WriterSuite(s.ToString()) equals s.
        /// </summary>
        public override string ToString() {
            return $"{Lead},{Senior},{Junior}";
        }

        /// <summary>
        /// Equality is by the three indices, and GetHashCode combines the same three. Equal suites
        /// therefore hash alike and work as dictionary keys.
        /// </summary>
        public override bool Equals(object obj) {
            return obj is WriterSuite other &&
                   Lead == other.Lead &&
                   Senior == other.Senior &&
                   Junior == other.Junior;
        }

        public override int GetHashCode() {
            return HashCode.Combine(Lead, Senior, Junior);
        }
    }
}
