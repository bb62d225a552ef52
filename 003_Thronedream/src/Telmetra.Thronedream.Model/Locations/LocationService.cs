/*
 * Holds the rules for location cards: finding the home location, counting access directions, and
 * applying damage and repair. Damage and repair each return a new GameState and updated Card. Each
 * writes the card through CardService, adds a story element only when the pillaged status flips,
 * and records a state change. Damage is capped at Strength. A fully damaged location can change
 * owner depending on which side has characters resident there.
 */
using System;
using System.Linq;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Core;
using AccessDirection = Telmetra.Thronedream.Core.AccessDirectionFlags;

namespace Telmetra.Thronedream.Model.Locations
{
    internal class LocationService : ILocationService
    {
        private readonly ICardService CardService;
        private readonly IBoardService BoardService;
        private readonly IZoneService ZoneService;
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;

        public LocationService(ICardService cardService,
            IBoardService boardService,
            IZoneService zoneService,
            ILocationPillagedDeterminer locationPillagedDeterminer)
        {
            CardService = cardService;
            BoardService = boardService;
            ZoneService = zoneService;
            LocationPillagedDeterminer = locationPillagedDeterminer;
        }

        public bool IsHomeLocation(Card location)
        {
            // A home location is a player-owned location carrying an EntryPointEffect; the first
            // such effect found returns true.
            if (location.CardType != CardType.Location || !location.IsOwnedByPlayer)
            {
                return false;
            }

            for (int i = 0; i < location.Effects.Length; ++i)
            {
                if (location.Effects[i] is EntryPointEffect)
                {
                    return true;
                }
            }

            return false;
        }

        public Card GetHomeLocation(GameState state)
        {
            // Searches player-owned location cards in the Character zone and returns the first
            // home location in that order, or null when there is none.
            var locations = ZoneService.GetCards(state, CardType.Location, CardZone.Character, CardOwnershipQuery.Player);
            for (int i = 0; i < locations.Length; ++i)
            {
                var location = locations[i];
                if (IsHomeLocation(location))
                {
                    return location;
                }
            }

            return null;
        }

        public int GetNumAccessDirections(Card location)
        {
            if (location.CardType != CardType.Location)
            {
                throw new ArgumentException("The card must be a location");
            }

            // Counts which of the four compass flags are set, so a location open north and south
            // returns 2; any other bits are not counted.
            int num = 0;
            if (((int)location.AccessDirection & (int)AccessDirection.North) == (int)AccessDirection.North)
            {
                ++num;
            }

            if (((int)location.AccessDirection & (int)AccessDirection.East) == (int)AccessDirection.East)
            {
                ++num;
            }

            if (((int)location.AccessDirection & (int)AccessDirection.South) == (int)AccessDirection.South)
            {
                ++num;
            }

            if (((int)location.AccessDirection & (int)AccessDirection.West) == (int)AccessDirection.West)
            {
                ++num;
            }

            return num;
        }

        public int CalculateMaxDamageThatCanBeDealtToLocation(Card location)
        {
            // With Strength 5, the location is fully damaged at Damage 5.
            return location.Strength;
        }

        public int CalculateMaxRemainingDamageThatCanBeDealtToLocation(Card location)
        {
            // Returns zero when the location is fully damaged.
            return CalculateMaxDamageThatCanBeDealtToLocation(location) - location.Damage;
        }

        public (GameState State, Card Location) DamageLocation(GameState state, Card location, int damage)
        {
            int maxDamage = CalculateMaxDamageThatCanBeDealtToLocation(location);
            // Pillaged status is captured before the change so the story element is added only on
            // the transition into pillaged, not on every later hit.
            bool isPillagedBeforeChange = LocationPillagedDeterminer.IsLocationPillaged(location);

            // Damage is clamped at the maximum: Strength 5, Damage 3 and a hit of 4 give 5, not 7.
            location = location.WithDamage(Math.Min(maxDamage, location.Damage + damage));
            // The damaged card is written into state before the ownership check, so that check
            // works on the updated state.
            state = CardService.Update(state, location);

            if (LocationPillagedDeterminer.IsLocationPillaged(location) && !isPillagedBeforeChange)
            {
                var storyElement = new LocationPillagedStoryElement(location.ID, state.NumTurn);
                state = state.WithStory(state.Story.Add(storyElement));
            }

            // Ownership may flip here, so the state change below reads the possibly updated
            // location.
            var ownershipResult = LocationOwnershipCheck(state, location);
            state = ownershipResult.State;
            location = ownershipResult.Location;

            // The requested damage is recorded, not the clamped increase. Ownership counts as lost
            // whenever the location ends up not player-owned.
            var p = new LocationPillagedStateChange(state, location.ID, location.BoardPosition, damage, !(location.IsOwnedByPlayer));
            state = state.AddStateChange(p);

            return (state, location);
        }

        public (GameState State, Card Location) LocationOwnershipCheck(GameState state, Card location)
        {
            if (location.CardType != CardType.Location)
            {
                throw new InvalidOperationException("The card must be a location");
            }

            // Ownership can change only at full damage; below the maximum the location is returned
            // as it is.
            if (location.Damage == CalculateMaxDamageThatCanBeDealtToLocation(location))
            {
                var cards = BoardService.GetResidentCards(state, location.BoardPosition);
                bool anyPlayerCharacter = false;
                bool anyOpponentCharacter = false;
                for (int i = 0; i < cards.Length; ++i)
                {
                    var card = cards[i];
                    // Only characters count toward either side; other resident cards are ignored.
                    if (card.CardType == CardType.Character)
                    {
                        if (card.IsOwnedByPlayer)
                        {
                            anyPlayerCharacter = true;
                        }
                        else
                        {
                            anyOpponentCharacter = true;
                        }
                    }
                }

                // A location flips only when exactly one side has characters there. A player
                // location holding only opponent characters passes to the opponent, and the
                // reverse also holds. If both sides or neither are present, ownership is
                // unchanged.
                if (location.IsOwnedByPlayer && !anyPlayerCharacter && anyOpponentCharacter)
                {
                    location = location.WithIsOwnedByPlayer(false);
                    state = CardService.Update(state, location);
                }
                else if (!location.IsOwnedByPlayer && anyPlayerCharacter && !anyOpponentCharacter)
                {
                    location = location.WithIsOwnedByPlayer(true);
                    state = CardService.Update(state, location);
                }
            }

            return (state, location);
        }

        public bool CanBeRepaired(GameState state, Card location)
        {
            // This form permits a full repair, and RepairLocation(state, location) relies on it
            // before removing all damage.
            return location.CardType == CardType.Location && location.Damage > 0 && location.IsOwnedByPlayer;
        }

        public ResourceAmount GetRepairCost(Card location)
        {
            // A full repair costs one gold per damage point; Damage 4 costs 4 gold.
            return new ResourceAmount(Resource.Gold, location.Damage);
        }

        public GameState RepairLocation(GameState state, Card location)
        {
            // Throws instead of returning unchanged state, so callers should check CanBeRepaired
            // first.
            if (!CanBeRepaired(state, location))
            {
                throw new InvalidOperationException("The location cannot be repaired");
            }

            state = RepairLocation(state, location, location.Damage).State;
            return state;
        }

        public bool CanBeRepaired(GameState state, Card location, int repairAmount)
        {
            // The amount must be positive and no more than current damage, which is why the
            // rebuild effect clamps its amount before calling.
            return location.CardType == CardType.Location && repairAmount > 0 && location.Damage >= repairAmount && location.IsOwnedByPlayer;
        }

        public (GameState State, Card Location) RepairLocation(GameState state, Card location, int repairAmount)
        {
            if (!CanBeRepaired(state, location, repairAmount))
            {
                throw new InvalidOperationException($"The location cannot be repaired for {repairAmount} damage");
            }

            // Mirrors DamageLocation: the story element is added only when this repair takes the
            // location out of pillaged status.
            bool isPillagedBeforeChange = LocationPillagedDeterminer.IsLocationPillaged(location);

            location = location.WithDamage(location.Damage - repairAmount);
            state = CardService.Update(state, location);

            var l = new LocationRepairedStateChange(state, location.ID, location.BoardPosition, repairAmount);
            state = state.AddStateChange(l);

            if (!LocationPillagedDeterminer.IsLocationPillaged(location) && isPillagedBeforeChange)
            {
                var storyElement = new LocationRepairedStoryElement(location.ID, state.NumTurn);
                state = state.WithStory(state.Story.Add(storyElement));
            }

            return (state, location);
        }
    }
}
