namespace Telmetra.Thronedream.Model.EndTurn;

/// <summary>An ordering value preferred for ordering an effect in the effect list so it can run before or after other effects.</summary>
public enum EndOfTurnOrder
{
    /// <summary>
    /// Declaration order gives Early 0, Standard 1 and Late 2.
    /// </summary>
    Early,
    Standard,
    Late
}
