/*
 * Decides whether a location is pillaged by comparing its damage with Strength divided by a
 * game-parameter divisor, using integer division. With Strength 10 and divisor 3 the threshold is
 * 3: Damage 4 is pillaged and Damage 3 is not. GetMinimumStructure returns 10 - 3 = 7.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Locations
{
    internal class LocationPillagedDeterminer : ILocationPillagedDeterminer
    {
        private readonly IGameParameters GameParameters;

        public LocationPillagedDeterminer(IGameParameters gameParameters)
        {
            GameParameters = gameParameters;
        }

        public bool IsLocationPillaged(Card location)
        {
            return location.Damage > location.Strength / GameParameters.LocationDamageThresholdDivisor;
        }

        public int GetMinimumStructure(Card location)
        {
            return location.Strength - location.Strength / GameParameters.LocationDamageThresholdDivisor;
        }
    }
}
