/*
 * Describes one card's full state (identity, text, cost, ownership, source, zone, combat numbers,
 * board position, threats, effects and links) as an immutable object filled once by its
 * constructor. Json.NET builds it through that single public constructor, matching parameter names
 * to members. The attributes keep serialized cards compact: most members are left out when they
 * hold their default or null. Members marked IgnoreAndPopulate come back with their DefaultValue
 * when absent, so an omitted field and its default are interchangeable.
 */
using Newtonsoft.Json;
using System.Collections.Immutable;
using System.ComponentModel;

namespace Telmetra.Thronedream.Core {

    public class CardCore {

        /// <summary>
        /// Omitted from JSON when -1, and a missing ID is read as -1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(-1)]
        public readonly int ID;

        /// <summary>
        /// Null text members are left out of the JSON rather than written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly string Name;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly string FlavourText;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly string PrecipitatingEvent;

        /// <summary>
        /// Plain Ignore: the cost is omitted when it equals its type's default, and a missing cost
        /// stays at that default, since no DefaultValue is given.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public readonly ResourceAmount Cost;

        /// <summary>
        /// Defaults to true, so only cards not owned by the player carry this member in JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(true)]
        public readonly bool IsOwnedByPlayer;
        
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(CardSource.Planning)]
        public readonly CardSource CardSource;
        
        /// <summary>
        /// No attribute, so the card type is always written, even at the enum's default.
        /// </summary>
        public readonly CardType CardType;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(CardZone.Board)]
        public readonly CardZone Zone;

        /// <summary>
        /// Zero strength, damage and loyalty are omitted, and absent values read back as zero.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public readonly int Strength;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public readonly int Damage;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public readonly int Loyalty;

        /// <summary>
        /// Nullable, so a card without a board position has null here and no member in JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly BoardPos? BoardPosition;

        /// <summary>
        /// Omitted when the flags value is 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public readonly AccessDirectionFlags AccessDirection;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public readonly bool IsMultipleThreats;

        /// <summary>
        /// Null means the list is absent, which differs from an empty array; only null is dropped
        /// from JSON, while an empty array is still written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly ImmutableArray<int>? ThreatenedLocations;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public readonly ImmutableArray<IEffectCore>? Effects;

        /// <summary>
        /// Both this and DependencyID behave like ID: -1 is omitted on write and filled in when
        /// missing on read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(-1)]
        public readonly int DefiningCharacteristic;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(-1)]
        public readonly int DependencyID;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public readonly bool IsHomeLocation;

        /// <summary>
        /// Stores each argument as given without validation; the attribute defaults apply only
        /// during JSON reading, not here.
        /// </summary>
        public CardCore(int id, string name, string flavourText, string precipitatingEvent,
                        ResourceAmount cost, bool isOwnedByPlayer, CardSource cardSource, CardType cardType, CardZone zone,
                        int strength, int damage, int loyalty, BoardPos? boardPosition, AccessDirectionFlags accessDirection,
                        bool isMultipleThreats, ImmutableArray<int>? threatenedLocations, ImmutableArray<IEffectCore>? effects,
                        int definingCharacteristic, int dependencyID, bool isHomeLocation) 
        {
            ID = id;
            Name = name;
            FlavourText = flavourText;
            PrecipitatingEvent = precipitatingEvent;
            Cost = cost;
            IsOwnedByPlayer = isOwnedByPlayer;
            CardSource = cardSource;
            CardType = cardType;
            Zone = zone;
            Damage = damage;
            Loyalty = loyalty;
            Strength = strength;
            BoardPosition = boardPosition;
            AccessDirection = accessDirection;
            IsMultipleThreats = isMultipleThreats;
            ThreatenedLocations = threatenedLocations;
            Effects = effects;
            DefiningCharacteristic = definingCharacteristic;
            DependencyID = dependencyID;
            IsHomeLocation = isHomeLocation;
        }
    }
}
