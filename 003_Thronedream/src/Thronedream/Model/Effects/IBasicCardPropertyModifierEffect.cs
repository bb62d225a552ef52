using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Effects;

/// <summary>Indicates an effect on a card that modifies a basic card property like unit strength or card value.</summary>
internal interface IBasicCardPropertyModifierEffect : IEffect
{
    /// <summary>Returns a new card with the relevant basic property modified.</summary>
    Card ModifyBasicCardProperty(Card card);
}
