/*
 * Card kinds; values follow declaration order, so Location is zero.
 */
namespace Telmetra.Thronedream.Core {
    public enum CardType {
        Location,
        Unit,
        Character,
        Action,
        LocalCondition,
        GlobalCondition
    }
}
