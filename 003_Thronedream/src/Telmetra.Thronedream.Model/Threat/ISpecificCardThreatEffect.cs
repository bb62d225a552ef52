using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Threat
{
    /// <summary>A threat card effect on a specific card, which is dropped when it no longer applies to that card.</summary>
    public interface ISpecificCardThreatEffect : IEffect
    {
        int SpecificCardID { get; }

        bool IsEffectStillValid(GameState state, Card specificCard);
    }
}
