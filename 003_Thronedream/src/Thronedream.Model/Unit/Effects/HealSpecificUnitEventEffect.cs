/*
 * An event effect that heals a fixed amount of damage from one card, identified by ID, and that
 * also keeps the board position given when it was created. When the event is chosen, OnChosen
 * looks the card up in the current state and hands the heal to IUnitService, returning the updated
 * state. ToEffectCore reduces the effect to the card ID and the amount. The two
 * IRelatedCardsEffect members link the effect to that card only while the card is not in the hand.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Text;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class HealSpecificUnitEventEffect : EffectBase, IEventEffect, ISpecificCardEffect, IRelatedCardsEffect
{
    public int Amount { get; }
    public int SpecificCardID { get; }
    public BoardPos BoardPosition { get; }

    /// <summary>
    /// The value goes to EffectBase. Amount, target ID and position are fixed for the effect's
    /// lifetime.
    /// </summary>
    public HealSpecificUnitEventEffect(double value, int amount, int specificCardID, BoardPos boardPosition) : base(value)
    {
        Amount = amount;
        SpecificCardID = specificCardID;
        BoardPosition = boardPosition;
    }

    public override string GetDescription(EffectContext context)
    {
        return $"Heal {Amount} damage from {TextEmbed.Card(SpecificCardID)}";
    }

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        return new HealSpecificUnitEventEffectCore(SpecificCardID, Amount);
    }

    public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
    {
        // The card is fetched from the state passed in, so the heal applies to the card as it
        // stands when the event is chosen. The second element returned by HealUnit is discarded.
        var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
        (state, var _) = serviceProvider.GetRequiredService<IUnitService>().HealUnit(state, card, Amount);
        return state;
    }

    /// <summary>
    /// Each call builds a new list holding the same two fixed concepts.
    /// </summary>
    public IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
    {
        var list = new List<EventEffectConcept>();
        list.Add(new EventEffectConcept("The Restoration", "restoration"));
        list.Add(new EventEffectConcept("Resilience", "resilience"));
        return list;
    }

    IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
    {
        var unit = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
        // A card in the hand gets an empty result, so the effect counts as related to its target
        // only after that card has left the hand.
        if (unit.Zone != CardZone.Hand)
        {
            return ImmutableArray.Create(unit);
        }
        return ImmutableArray<Card>.Empty;
    }

    bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
    {
        // Applies the same rule as GetRelatedCards, but checks the given target directly instead
        // of looking the card up by ID.
        return targetCard.ID == SpecificCardID && targetCard.Zone != CardZone.Hand;
    }
}
