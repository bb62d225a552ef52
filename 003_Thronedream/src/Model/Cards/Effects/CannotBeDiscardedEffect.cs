/*
 * Zero-valued marker effect that shows "Cannot be discarded" and has a null effect core; the
 * cost-change factory looks for it by type.
 */
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class CannotBeDiscardedEffect : EffectBase
    {
        public CannotBeDiscardedEffect() : base(0)
        { }

        override public string GetDescription(EffectContext context)
        {
            return "Cannot be discarded";
        }

        override public Core.IEffectCore ToEffectCore(EffectContext context)
        {
            return null;
        }
    }
}
