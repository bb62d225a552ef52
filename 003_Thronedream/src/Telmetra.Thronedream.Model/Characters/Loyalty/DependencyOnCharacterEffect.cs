/*
 * Marks a card as depending on another card, identified by SpecificCardID, and describes that
 * dependency using the other card's current name. It changes no card properties:
 * ModifyBasicCardProperty returns its input as is.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    public class DependencyOnCharacterEffect : EffectBase, IBasicCardPropertyModifierEffect
    {
        public int SpecificCardID { get; }

        public DependencyOnCharacterEffect(double value, int specificCardID) : base(value)
        {
            SpecificCardID = specificCardID;
        }

        public override string GetDescription(EffectContext context)
        {
            // The name is looked up from the current game state each time the description is
            // built, so it reflects any later changes to that card.
            var cardService = context.ServiceProvider.GetRequiredService<ICardService>();
            var card = cardService.GetCard(context.State, SpecificCardID);
            return $"Discard this card if {card.Name} leaves play";
        }

        public override IEffectCore ToEffectCore(EffectContext context) => new DependencyOnCharacterEffectCore(SpecificCardID);

        public Card ModifyBasicCardProperty(Card card) => card;
    }
}
