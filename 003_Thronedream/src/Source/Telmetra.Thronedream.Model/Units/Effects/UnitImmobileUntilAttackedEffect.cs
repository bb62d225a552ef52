/*
 * Marks a unit as immobile until it is attacked, as a zero-value effect with a fixed description
 * and a parameterless UnitImmobileUntilAttackedEffectCore.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitImmobileUntilAttackedEffect : EffectBase, IUnitImmobileUntilAttackedEffect
{
    public UnitImmobileUntilAttackedEffect() : base(0)
    {
    }

    public override string GetDescription(EffectContext context) => "Immobile until attacked";

    public override IEffectCore ToEffectCore(EffectContext context) => new Core.Effects.UnitImmobileUntilAttackedEffectCore();
}
