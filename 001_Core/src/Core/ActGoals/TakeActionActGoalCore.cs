/*
 * Act goal holding a resource plus a card's name, flavor text and image URL. All four are readonly
 * fields, assigned once in the constructor in parameter order, and the class has no behavior of
 * its own.
 */
namespace Telmetra.Thronedream.Core.ActGoals {
    public class TakeActionActGoalCore : IActGoalCore {

        public readonly Resource Resource;
        public readonly string CardName;
        public readonly string CardFlavorText;
        public readonly string CardImageUrl;

        public TakeActionActGoalCore(Resource resource, string cardName, string cardFlavorText, string cardImageUrl) {
            Resource = resource;
            CardName = cardName;
            CardFlavorText = cardFlavorText;
            CardImageUrl = cardImageUrl;
        }

    }
}
