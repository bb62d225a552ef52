using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Cards.Effects;

/// <summary>An effect that prevents using resources to remove the card from play.</summary>
/// <remarks>Indended to prevent removal of the card by an enemy card that's removing play.</remarks>
internal interface IRestrictPayToRemoveFromPlayEffect
{
    /// <summary>
    /// Each resource listed here cannot be spent to remove the card from play.
    /// </summary>
    IReadOnlyList<Resource> PreventedResources { get; }
}
