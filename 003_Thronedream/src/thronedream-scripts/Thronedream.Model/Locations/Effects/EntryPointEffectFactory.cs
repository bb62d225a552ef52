using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    /// <summary>
    /// Makes a location with entry points - that is a location that allows you to
    /// play a unit or character in cases where you'd normally require that a character
    /// be in the location.
    /// </summary>
    internal class EntryPointEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;

        public EntryPointEffectFactory(IGameParameters gameParameters)
        {
            GameParameters = gameParameters;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // This is a fixed-value effect. It is offered only when EntryPointValue lies inside
            // [minValue, maxValue], both ends inclusive.
            if (!(minValue <= GameParameters.EntryPointValue && maxValue >= GameParameters.EntryPointValue))
            {
                return new List<IEffect>();
            }

            // Can't have more than one.
            if (effectContext.PeerEffects.Any(e => e is EntryPointEffect))
            {
                return new List<IEffect>();
            }

            // Synthesized entry points are never the throne. Only the throne card sets IsThrone.
            var effect = new EntryPointEffect(false, GameParameters.EntryPointValue);
            return new List<IEffect> { effect };
        }
    }
}
