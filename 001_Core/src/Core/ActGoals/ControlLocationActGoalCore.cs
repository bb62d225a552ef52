/*
 * Act goal holding a single location card ID, fixed once by the constructor.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class ControlLocationActGoalCore : IActGoalCore {

        public readonly int LocationCardID;

        public ControlLocationActGoalCore(int locationCardID) {
            LocationCardID = locationCardID;
        }

    }
}
