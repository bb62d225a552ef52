/*
 * History entry for one combat, holding the turn, the location ID, each side's unit IDs, the IDs
 * each side lost and the CombatResult. All fields are readonly and assigned in constructor order.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.History {
    public class CombatHistoricalElement : IHistoricalElement {

        public readonly int Turn;
        public readonly int LocationID;
        public readonly ImmutableArray<int> PlayerUnitIDs;
        public readonly ImmutableArray<int> EnemyUnitIDs;
        public readonly ImmutableArray<int> UnitsLostByPlayer;
        public readonly ImmutableArray<int> UnitsLostByEnemy;
        public readonly CombatResult Result;

        /// <summary>
        /// The four ImmutableArray arguments share one type, so passing the player and enemy lists
        /// in the wrong order still compiles.
        /// </summary>
        public CombatHistoricalElement(int turn, int locationID, ImmutableArray<int> playerUnitIDs, ImmutableArray<int> enemyUnitIDs,
                                       ImmutableArray<int> unitsLostByPlayer, ImmutableArray<int> unitsLostByEnemy, CombatResult result) {
            Turn = turn;
            LocationID = locationID;
            PlayerUnitIDs = playerUnitIDs;
            EnemyUnitIDs = enemyUnitIDs;
            UnitsLostByPlayer = unitsLostByPlayer;
            UnitsLostByEnemy = unitsLostByEnemy;
            Result = result;
        }

    }
}
