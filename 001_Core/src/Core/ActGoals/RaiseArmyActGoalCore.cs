/*
 * Act goal with no fields; only its type sets it apart.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class RaiseArmyActGoalCore : IActGoalCore {
    }
}
