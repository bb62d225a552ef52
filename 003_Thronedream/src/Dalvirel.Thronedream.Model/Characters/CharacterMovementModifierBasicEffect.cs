/*
 * A movement modifier that changes a card's base stats rather than acting on play:
 * ModifyBasicCardProperty adds Amount to both Move and MoveLeft, and GetDescription shows the
 * signed Amount.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Characters
{
    class CharacterMovementModifierBasicEffect : EffectBase, IBasicCardPropertyModifierEffect
    {
        public int Amount { get; }

        public CharacterMovementModifierBasicEffect( double value, int amount )
            : base(value)
        {
            this.Amount = amount;
        }

        public override string GetDescription( EffectContext context )
        {
            // The three-section format puts a sign on non-zero amounts: 2 gives "Move +2", -1
            // gives "Move -1" and 0 gives "Move 0".
            return string.Format("Move {0:+#;-#;0}", this.Amount);
        }

        public override IEffectCore ToEffectCore( EffectContext context )
        {
            return new CharacterMovementModifierBasicEffectCore();
        }

        public Card ModifyBasicCardProperty( Card card )
        {
            // Both values rise, so Move 3 and MoveLeft 1 with Amount 2 become Move 5 and MoveLeft
            // 3.
            return card.WithMove(card.Move + this.Amount).WithMoveLeft(card.MoveLeft + this.Amount);
        }
    }
}
