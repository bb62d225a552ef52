using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Events;

/// <summary>Identifies an effect that has a specific card ID.</summary>
internal interface ISpecificCardEffect : IEffect
{
    /// <summary>
    /// ID of the card this effect refers to.
    /// </summary>
    int SpecificCardID { get; }
}
