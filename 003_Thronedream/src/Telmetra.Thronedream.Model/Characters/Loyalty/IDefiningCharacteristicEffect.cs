using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    /// <summary>An effect that is the defining characteristic of its card.</summary>
    public interface IDefiningCharacteristicEffect : IEffect
    {
    }
}
