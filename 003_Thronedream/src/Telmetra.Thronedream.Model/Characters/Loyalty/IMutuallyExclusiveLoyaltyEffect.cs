using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    /// <summary>A loyalty effect that is not synthesized beside another one of its kind.</summary>
    public interface IMutuallyExclusiveLoyaltyEffect : IEffect
    {
    }
}
