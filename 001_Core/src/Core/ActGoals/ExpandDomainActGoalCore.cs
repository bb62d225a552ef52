/*
 * Act goal with no data; its type alone carries its meaning.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class ExpandDomainActGoalCore : IActGoalCore {
    }
}
