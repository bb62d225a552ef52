/*
 * An on-play movement modifier: OnPlay raises only MoveLeft, leaves Move as it was, and writes the
 * changed card back into the game state through the ICardService resolved from the service
 * provider. CharacterService.ModifyLoyalty is one caller; it runs OnPlay on a loyalty effect's
 * inner effect when loyalty reaches its maximum.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Core;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Telmetra.Thronedream.Model.Characters
{
    class CharacterMovementModifierEffect : EffectBase, IOnPlayEffect
    {
        public int Amount { get; }

        public CharacterMovementModifierEffect( double value, int amount )
            : base(value)
        {
            this.Amount = amount;
        }

        public GameState OnPlay( GameState state, Card card, IServiceProvider serviceProvider )
        {
            // Adding Amount to both and taking the smaller value caps MoveLeft at Move + Amount:
            // Move 3, MoveLeft 1 and Amount 2 give min(5, 3) = 3.
            card = card.WithMoveLeft(Math.Min(card.Move + this.Amount, card.MoveLeft + this.Amount));

            var cardService = serviceProvider.GetRequiredService<ICardService>();
            return cardService.Update(state, card);
        }

        public override string GetDescription( EffectContext context )
        {
            return string.Format("<move> {0:+#;-#;0}", this.Amount);
        }

        public override IEffectCore ToEffectCore( EffectContext context )
        {
            // Returns the same core type as the basic variant, and the core carries no amount.
            return new CharacterMovementModifierBasicEffectCore();
        }
    }
}
