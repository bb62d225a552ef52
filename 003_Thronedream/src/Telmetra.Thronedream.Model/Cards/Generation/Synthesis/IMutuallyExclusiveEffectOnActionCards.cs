using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis
{
    /// <summary>An action card effect that is not synthesized beside another one of its kind.</summary>
    public interface IMutuallyExclusiveEffectOnActionCards : IEffect
    {
    }
}
