namespace Telmetra.Thronedream.Model.Abilities;

/// <summary>Indicates what additional input an ability requires from the player.</summary>
public enum AdditionalInput
{
    /// <summary>No additional input is needed when triggering the ability.</summary>
    None,
    
    /// <summary>Input should be directed for the player to confirm the ability usage.</summary>
    Confirm,
    
    /// <summary>An ability uses and requires the board position of the card usage.</summary>
    DetermineLocation,
}
