/*
 * Queries and changes for a location card. Methods that change state take a GameState and return
 * one, and several return it paired with the location card. Repair comes as two pairs of check and
 * apply overloads, one without and one with an explicit repair amount.
 */
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Locations
{
    interface ILocationService
    {
        bool IsHomeLocation(Card location);
        int CalculateMaxDamageThatCanBeDealtToLocation(Card location);
        int CalculateMaxRemainingDamageThatCanBeDealtToLocation(Card location);
        (GameState State, Card Location) DamageLocation(GameState state, Card location, int damage);
        (GameState State, Card Location) LocationOwnershipCheck(GameState state, Card location);
        bool CanBeRepaired(GameState state, Card location);
        GameState RepairLocation(GameState state, Card location);
        bool CanBeRepaired(GameState state, Card location, int repairAmount);
        (GameState State, Card Location) RepairLocation(GameState state, Card location, int repairAmount);
    }
}
