/*
 * Act goal holding one location card ID, readonly and set only in the constructor.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class DefendActGoalCore : IActGoalCore {

        public readonly int LocationCardID;

        public DefendActGoalCore(int locationCardID) {
            LocationCardID = locationCardID;
        }

    }
}
