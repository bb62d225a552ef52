/*
 * Defines the single card record used for every card type: locations, units, characters, actions
 * and conditions. Values are set either by the public constructor for new cards or by the private
 * one that Newtonsoft.Json fills on load, and nothing mutates them afterwards. Each With method
 * copies the card through the protected copy constructor and changes one property on the copy.
 * Changing a card therefore means producing a new instance and storing it back, as
 * CardService.Update does by ID. The static Create methods preset type, player ownership and free
 * cost.
 */
using System.Collections.Immutable;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Cards {
    public class Card : IVisibleStoryElement {
        /// <summary>
        /// [JsonProperty] on each property lets Newtonsoft.Json write the private setters when
        /// loading. An ID of -1 means the card has no place in the card list yet, which
        /// CardService.EnsureCardHasIdentifier checks for.
        /// </summary>
        [JsonProperty]
        public int ID { get; private set; }

        /// <summary>
        /// Starts at 0 and changes only through IncrementVersion or WithVersion. The copy
        /// constructor keeps it, so other With calls leave it unchanged.
        /// </summary>
        [JsonProperty]
        public int Version { get; private set; }

        [JsonProperty]
        public string Name { get; private set; } = "";

        [JsonProperty]
        public string FlavourText { get; private set; }

        [JsonProperty]
        public string PrecipitatingEvent { get; private set; }

        [JsonProperty]
        public string ImageID { get; private set; }

        [JsonProperty]
        public ResourceAmount Cost { get; private set; }

        [JsonProperty]
        public bool IsOwnedByPlayer { get; private set; }

        [JsonProperty]
        public CardSource CardSource { get; private set; }

        [JsonProperty]
        public CardType CardType { get; private set; }

        /// <summary>
        /// New cards start in CardZone.Deck. WithZone changes only the zone and leaves
        /// BoardPosition as it was.
        /// </summary>
        [JsonProperty]
        public CardZone Zone { get; private set; }

        [JsonProperty]
        public int Strength { get; private set; }

        [JsonProperty]
        public int Damage { get; private set; }

        [JsonProperty]
        public int Loyalty { get; private set; }

        [JsonProperty]
        public int NumUnits { get; private set; }

        [JsonProperty]
        public int Move { get; private set; }

        /// <summary>
        /// Set equal to Move on construction. WithMove does not touch MoveLeft, so changing Move
        /// does not refill the remaining move.
        /// </summary>
        [JsonProperty]
        public int MoveLeft { get; private set; }

        [JsonProperty]
        public bool IsExerted { get; private set; }

        [JsonProperty]
        public BoardPos BoardPosition { get; private set; }

        [JsonProperty]
        public AccessDirectionFlags AccessDirection { get; private set; }

        [JsonProperty]
        public ImmutableArray<IEffect> Effects { get; private set; }

        /// <summary>
        /// Is -1 after the public constructor. A card loaded from JSON without this field gets 0
        /// instead, because the private constructor sets no defaults.
        /// </summary>
        [JsonProperty]
        public int DependencyID { get; private set; }

        [JsonProperty]
        public CharacterTrajectory CharacterTrajectory { get; private set; }

        [JsonProperty]
        public bool IsPivotal { get; private set; }

        /// <summary>
        /// Starts at 1. ContextService reports a card as copied only when this exceeds 1.
        /// </summary>
        [JsonProperty]
        public int NumThreatCopiesCreated { get; private set; }

        /// <summary>
        /// Set to an empty array rather than the default value, because reading Length on a default
        /// ImmutableArray throws.
        /// </summary>
        [JsonProperty]
        public ImmutableArray<BoardPos> InitialThreatPositions { get; private set; }
        /// <summary>
        /// These explicit interface members expose FlavourText and ID under the story-element names
        /// without adding public members to Card.
        /// </summary>
        string IVisibleStoryElement.Description => FlavourText;

        int IVisibleStoryElement.CardID => ID;

        /// <summary>
        /// Damage, Version and IsExerted keep their defaults (0, 0 and false). The lines below set
        /// every other field that needs a starting value.
        /// </summary>
        public Card(int cardInd, CardSource source, CardType cardType, bool isPlayerCard, ResourceAmount cost, ImmutableArray<IEffect> effects,
                    int strength = 0, int numUnits = 0, int loyalty = 0, AccessDirectionFlags accessDirection = AccessDirectionFlags.None) {
            ID = cardInd;
            CardSource = source;
            CardType = cardType;
            IsOwnedByPlayer = isPlayerCard;
            Cost = cost;
            Effects = effects;
            Strength = strength;
            NumUnits = numUnits;
            Loyalty = loyalty;
            AccessDirection = accessDirection;
            Zone = CardZone.Deck;
            BoardPosition = BoardPos.Undefined;
            DependencyID = -1;
            // Armies and characters move one cell a turn unless effects change it.
            Move = cardType == CardType.Unit || cardType == CardType.Character ? 1 : 0;
            // A new card can use its full move at once.
            MoveLeft = Move;
            NumThreatCopiesCreated = 1;
            InitialThreatPositions = ImmutableArray<BoardPos>.Empty;
        }

        /// <summary>
        /// Used only by Newtonsoft.Json. None of the public constructor's defaults apply, so fields
        /// missing from the JSON keep their type defaults, such as a Move of 0.
        /// </summary>
        [JsonConstructor]
        private Card() {
        }

        /// <summary>
        /// Copies every property one to one; sharing the arrays is enough because they are
        /// immutable. Any new property must also be copied here, or every With call will reset it
        /// on the copy.
        /// </summary>
        protected Card(Card other) {
            ID = other.ID;
            Version = other.Version;
            Name = other.Name;
            FlavourText = other.FlavourText;
            PrecipitatingEvent = other.PrecipitatingEvent;
            ImageID = other.ImageID;
            Cost = other.Cost;
            IsOwnedByPlayer = other.IsOwnedByPlayer;
            CardSource = other.CardSource;
            CardType = other.CardType;
            Zone = other.Zone;
            Strength = other.Strength;
            Damage = other.Damage;
            Loyalty = other.Loyalty;
            NumUnits = other.NumUnits;
            Move = other.Move;
            MoveLeft = other.MoveLeft;
            IsExerted = other.IsExerted;
            BoardPosition = other.BoardPosition;
            AccessDirection = other.AccessDirection;
            Effects = other.Effects;
            DependencyID = other.DependencyID;
            CharacterTrajectory = other.CharacterTrajectory;
            IsPivotal = other.IsPivotal;
            NumThreatCopiesCreated = other.NumThreatCopiesCreated;
            InitialThreatPositions = other.InitialThreatPositions;        }

        /// <summary>
        /// Location cards are player-owned, free and not yet in the card list (ID -1). Only the
        /// access direction and the source vary.
        /// </summary>
        public static Card CreateLocationCard(AccessDirectionFlags accessDirection, CardSource source) {
            return new Card(-1, source, CardType.Location, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty, accessDirection: accessDirection);
        }

        /// <summary>
        /// A single-unit player army of the given strength with loyalty 0.
        /// </summary>
        public static Card CreatePlayerUnitCard(int strength) {
            return new Card(-1, CardSource.Planning, CardType.Unit, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty, strength, 1, 0);
        }

        // New characters start halfway to the maximum loyalty (4).
        public static Card CreateCharacterCard() {
            return new Card(-1, CardSource.Planning, CardType.Character, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty, 0, 1, 2);
        }

        /// <summary>
        /// This factory and the two condition factories differ only in card type: all three are
        /// free, player-owned and have no effects.
        /// </summary>
        public static Card CreatePlayerActionCard() {
            return new Card(-1, CardSource.Planning, CardType.Action, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty);
        }

        public static Card CreatePlayerConditionLocalCard() {
            return new Card(-1, CardSource.Planning, CardType.LocalCondition, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty);
        }

        public static Card CreatePlayerConditionGlobalCard() {
            return new Card(-1, CardSource.Planning, CardType.GlobalCondition, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty);
        }

        /// <summary>
        /// Both matches every card, while Player and Threat split on IsOwnedByPlayer. Any other
        /// query value matches nothing.
        /// </summary>
        public bool Matches(CardOwnershipQuery query) {
            return query == CardOwnershipQuery.Both ||
                query == CardOwnershipQuery.Player && IsOwnedByPlayer ||
                query == CardOwnershipQuery.Threat && !IsOwnedByPlayer;
        }

        /// <summary>
        /// Returns a copy one version higher, so version 3 gives 4. The original instance stays at
        /// 3.
        /// </summary>
        public Card IncrementVersion() {
            return new Card(this) { Version = Version + 1 };
        }

        /// <summary>
        /// CardService calls this when registering a card, so the ID becomes the card's index in
        /// the card list.
        /// </summary>
        public Card WithID(int iD) {
            return new Card(this) { ID = iD };
        }

        public Card WithVersion(int version) {
            return new Card(this) { Version = version };
        }

        public Card WithName(string name) {
            return new Card(this) { Name = name };
        }

        public Card WithFlavourText(string flavourText) {
            return new Card(this) { FlavourText = flavourText };
        }

        public Card WithPrecipitatingEvent(string precipitatingEvent) {
            return new Card(this) { PrecipitatingEvent = precipitatingEvent };
        }

        public Card WithImageID(string imageID) {
            return new Card(this) { ImageID = imageID };
        }

        public Card WithCost(ResourceAmount cost) {
            return new Card(this) { Cost = cost };
        }

        public Card WithIsOwnedByPlayer(bool isOwnedByPlayer) {
            return new Card(this) { IsOwnedByPlayer = isOwnedByPlayer };
        }

        public Card WithCardSource(CardSource cardSource) {
            return new Card(this) { CardSource = cardSource };
        }

        public Card WithZone(CardZone zone) {
            return new Card(this) { Zone = zone };
        }

        /// <summary>
        /// No bounds are applied here or in the other stat setters; negative or large values are
        /// stored as given.
        /// </summary>
        public Card WithStrength(int strength) {
            return new Card(this) { Strength = strength };
        }

        public Card WithDamage(int damage) {
            return new Card(this) { Damage = damage };
        }

        public Card WithLoyalty(int loyalty) {
            return new Card(this) { Loyalty = loyalty };
        }

        public Card WithMove(int move) {
            return new Card(this) { Move = move };
        }

        public Card WithMoveLeft(int moveLeft) {
            return new Card(this) { MoveLeft = moveLeft };
        }

        public Card WithIsExerted(bool isExerted) {
            return new Card(this) { IsExerted = isExerted };
        }

        public Card WithBoardPosition(BoardPos boardPosition) {
            return new Card(this) { BoardPosition = boardPosition };
        }

        public Card WithAccessDirection(AccessDirectionFlags accessDirection) {
            return new Card(this) { AccessDirection = accessDirection };
        }

        public Card WithEffects(ImmutableArray<IEffect> effects) {
            return new Card(this) { Effects = effects };
        }

        public Card WithDependencyID(int dependencyID) {
            return new Card(this) { DependencyID = dependencyID };
        }

        public Card WithCharacterTrajectory(CharacterTrajectory characterTrajectory) {
            return new Card(this) { CharacterTrajectory = characterTrajectory };
        }

        public Card WithIsPivotal(bool isPivotal) {
            return new Card(this) { IsPivotal = isPivotal };
        }

        public Card WithNumThreatCopiesCreated(int numThreatCopiesCreated) {
            return new Card(this) { NumThreatCopiesCreated = numThreatCopiesCreated };
        }

        public Card WithInitialThreatPositions(ImmutableArray<BoardPos> initialThreatPositions) {
            return new Card(this) { InitialThreatPositions = initialThreatPositions };
        }
    }
}
