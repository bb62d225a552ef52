/*
 * Act goal holding a single unit card ID, fixed once by the constructor.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class DefeatArmyActGoalCore : IActGoalCore {

        public readonly int UnitCardID;

        public DefeatArmyActGoalCore(int unitCardID) {
            UnitCardID = unitCardID;
        }

    }
}
