/*
 * An immutable amount of each of the three resources, which may be negative, with value equality
 * and component-wise addition and subtraction; Free is the all-zero default. Newtonsoft.Json
 * writes the three fields and rebuilds the struct through the three-argument constructor, whose
 * last two parameters read the Supplies and Influence properties; the computed properties are not
 * written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Core {
    public readonly struct ResourceAmount : IEquatable<ResourceAmount> {

        public static readonly ResourceAmount Free = default;

        public readonly int Gold;
        public readonly int Supplies;
        public readonly int Influence;

        [JsonIgnore]
        public int ConvertedTotal => Gold + Supplies + Influence;

        /// <summary>
        /// The component with the largest absolute value. Each test is strictly greater, so ties
        /// keep the earlier resource in Gold, Supplies, Influence order: (2, -5, 5) gives Supplies,
        /// and Free gives Gold.
        /// </summary>
        [JsonIgnore]
        public Resource DominantResource {
            get {
                var dominant = Resource.Gold;
                if (Math.Abs(Supplies) > Math.Abs(GetAmount(dominant))) {
                    dominant = Resource.Supplies;
                }
                if (Math.Abs(Influence) > Math.Abs(GetAmount(dominant))) {
                    dominant = Resource.Influence;
                }
                return dominant;
            }
        }

        /// <summary>
        /// The only non-zero component, such as Influence for (0, 0, -3); Free, or two or more
        /// non-zero components, throw InvalidOperationException.
        /// </summary>
        [JsonIgnore]
        public Resource SingleResource {
            get {
                if (Gold != 0 && Supplies == 0 && Influence == 0) {
                    return Resource.Gold;
                }
                if (Gold == 0 && Supplies != 0 && Influence == 0) {
                    return Resource.Supplies;
                }
                if (Gold == 0 && Supplies == 0 && Influence != 0) {
                    return Resource.Influence;
                }
                throw new InvalidOperationException($"{this} is not an amount of a single resource");
            }
        }

        // blue and red are the other names of Supplies and Influence.
        [JsonConstructor]
        public ResourceAmount(int gold, [JsonProperty(nameof(Supplies))] int blue, [JsonProperty(nameof(Influence))] int red) {
            Gold = gold;
            Supplies = blue;
            Influence = red;
        }

        /// <summary>
        /// An undefined Resource value matches none of the tests and yields Free.
        /// </summary>
        public ResourceAmount(Resource resource, int amount) {
            Gold = resource == Resource.Gold ? amount : 0;
            Supplies = resource == Resource.Supplies ? amount : 0;
            Influence = resource == Resource.Influence ? amount : 0;
        }

        public int GetAmount(Resource resource) {
            return resource switch {
                Resource.Gold => Gold,
                Resource.Supplies => Supplies,
                Resource.Influence => Influence,
                _ => throw new ArgumentOutOfRangeException(nameof(resource), resource, null)
            };
        }

        /// <summary>
        /// Clamps each component at zero on its own: (5, 1, 0) plus (-3, -4, 2) gives (2, 0, 2), so
        /// the Supplies shortfall is dropped rather than taken from another resource.
        /// </summary>
        public ResourceAmount AddStayingNonNegative(ResourceAmount other) {
            return new ResourceAmount(Math.Max(0, Gold + other.Gold), Math.Max(0, Supplies + other.Supplies), Math.Max(0, Influence + other.Influence));
        }

        /// <summary>
        /// Compares only which components are non-zero: (3, 0, 1) matches (-7, 0, 2) but not (3, 1,
        /// 1).
        /// </summary>
        public bool RequiresSameResources(ResourceAmount other) {
            return (Gold != 0) == (other.Gold != 0)
                && (Supplies != 0) == (other.Supplies != 0)
                && (Influence != 0) == (other.Influence != 0);
        }

        public static ResourceAmount operator +(ResourceAmount amount1, ResourceAmount amount2) {
            return new ResourceAmount(amount1.Gold + amount2.Gold, amount1.Supplies + amount2.Supplies, amount1.Influence + amount2.Influence);
        }

        /// <summary>
        /// No clamping here, so results may be negative.
        /// </summary>
        public static ResourceAmount operator -(ResourceAmount amount1, ResourceAmount amount2) {
            return new ResourceAmount(amount1.Gold - amount2.Gold, amount1.Supplies - amount2.Supplies, amount1.Influence - amount2.Influence);
        }

        public static bool operator ==(ResourceAmount amount1, ResourceAmount amount2) {
            return amount1.Equals(amount2);
        }

        public static bool operator !=(ResourceAmount amount1, ResourceAmount amount2) {
            return !amount1.Equals(amount2);
        }

        public bool Equals(ResourceAmount other) {
            return Gold == other.Gold && Supplies == other.Supplies && Influence == other.Influence;
        }

        public override bool Equals(object obj) {
            return obj is ResourceAmount other && Equals(other);
        }

        public override int GetHashCode() {
            return HashCode.Combine(Gold, Supplies, Influence);
        }

        // TextEmbed turns G, S and I into resource icons.
        public override string ToString() {
            var parts = new List<string>();
            if (Gold != 0) {
                parts.Add($"{Gold}G");
            }
            if (Supplies != 0) {
                parts.Add($"{Supplies}S");
            }
            if (Influence != 0) {
                parts.Add($"{Influence}I");
            }
            return parts.Count == 0 ? "0" : string.Join(" ", parts);
        }
    }
}
