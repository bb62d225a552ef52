/*
 * Changes a unit's movement by Amount. As a basic-property modifier it shifts both Move and
 * MoveLeft, while on play it shifts only MoveLeft and writes the card back into the state through
 * ICardService.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitMovementModifierEffect : EffectBase, IOnPlayEffect, IBasicCardPropertyModifierEffect
{
    public int Amount { get; }

    public UnitMovementModifierEffect(double value, int amount) : base(value)
    {
        Amount = amount;
    }

    /// <summary>
    /// The custom format shows the sign explicitly: 1 renders as "Move +1", -2 as "Move -2" and 0
    /// as "Move 0".
    /// </summary>
    public override string GetDescription(EffectContext context) => $"Move {Amount:+#;-#;0}";

    public override IEffectCore ToEffectCore(EffectContext context) => new UnitMovementModifierEffectCore();

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        card = card.WithMoveLeft(card.MoveLeft + Amount);
        // The change takes effect only in the state that Update returns, which is why that state
        // is returned rather than the input.
        state = serviceProvider.GetRequiredService<ICardService>().Update(state, card);
        return state;
    }

    public Card ModifyBasicCardProperty(Card card) => card.WithMove(card.Move + Amount).WithMoveLeft(card.MoveLeft + Amount);
}
