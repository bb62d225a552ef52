/*
 * An effect type that adds no members to IEffect.
 */
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    interface IUnitImmobileUntilAttackedEffect : IEffect
    {
    }
}
