/*
 * Empty interface that the act goal classes implement; it declares no members.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public interface IActGoalCore {
    }
}
