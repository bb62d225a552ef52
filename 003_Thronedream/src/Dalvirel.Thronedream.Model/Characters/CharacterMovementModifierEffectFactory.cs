/*
 * Offers movement modifier effects during effect synthesis, one for each movement amount whose
 * table value fits the requested range. At the character-loyalty location it yields on-play
 * CharacterMovementModifierEffect instances, with values scaled by the loyalty multiplier.
 * Everywhere else it yields CharacterMovementModifierBasicEffect instances.
 */
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Characters
{
    class CharacterMovementModifierEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;

        public CharacterMovementModifierEffectFactory( IGameParameters gameParameters )
        {
            this.GameParameters = gameParameters;
        }

        public List<IEffect> CreateEffects( double minValue, double maxValue, EffectSynthesisContext effectContext )
        {
            var result = new List<IEffect>();

            // Nothing is offered once either movement modifier is among the peer effects, so this
            // factory gives a card at most one.
            if ( !effectContext.PeerEffects.Any(e => e is CharacterMovementModifierEffect || e is CharacterMovementModifierBasicEffect) )
            {
                // The table index is the movement amount and starts at 1, so entry 0 is never
                // offered; a table of length 4 yields amounts 1 to 3.
                for ( int i = 1; i < this.GameParameters.CharacterMovementModifierValue.Length; i++ )
                {
                    double value = this.GameParameters.CharacterMovementModifierValue[i] 
                        * ( effectContext.Location == EffectLocation.Planning_Character_Loyalty ? this.GameParameters.MaxLoyaltyEffectValueMultiplier : 1 );
                    if ( value >= minValue && value <= maxValue )
                    {
                        if ( effectContext.Location == EffectLocation.Planning_Character_Loyalty )
                        {
                            result.Add(new CharacterMovementModifierEffect(value, i));
                        }
                        else
                        {
                            result.Add(new CharacterMovementModifierBasicEffect(value, i));
                        }
                    }
                }
            }

            return result;
        }
    }
}
