namespace Telmetra.Thronedream.Model.Cards;

/// <summary>
/// Result of a usability check. The two invalid members differ in whether the player needs an
/// explanation.
/// </summary>
public enum Validity
{
    Valid,
    
    /// <summary>Card cannot be used, but the result needs explanation.</summary>
    /// <remarks>Typically because feature is not yet implemented.</remarks>
    InvalidExplained,
    
    /// <summary>Card cannot be used because of a predetermined limitation.</summary>
    /// <remarks>Typical because the card is not in the player's hand or the effect couldn't possibly apply to a card.</remarks>
    InvalidObvious
}
