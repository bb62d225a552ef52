using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    /// <summary>A unit with this effect cannot move; the effect is removed when the unit is attacked.</summary>
    public interface IUnitImmobileUntilAttackedEffect : IEffect
    {
    }
}
