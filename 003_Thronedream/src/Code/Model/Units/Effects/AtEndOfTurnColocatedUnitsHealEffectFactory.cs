/*
 * Builds candidate end-of-turn heal effects for synthesis. Amounts run from 1 to 10 and each is
 * priced by GetValue. The factory declines when a peer is a loyalty-modifier effect or is
 * aggressively themed. A second heal is allowed only in the character-loyalty planning location,
 * and then it is flagged to use the "+" wording.
 */
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Locations;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    internal class AtEndOfTurnColocatedUnitsHealEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly IUnitService UnitService;

        public AtEndOfTurnColocatedUnitsHealEffectFactory(
            IGameParameters gameParameters,
            IUnitService unitService)
        {
            GameParameters = gameParameters;
            UnitService = unitService;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // The other effects are more combat-focused and combat already heals anyway
            if(effectContext.PeerEffects.Any(e =>
                e is ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect ||
                IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
            {
                // Any matching peer empties the result, so this heal never sits beside those
                // effects.
                return new();
            }

            // A heal already among the peers marks this one as additional. Outside the loyalty
            // planning location, that case returns nothing, so a card gets at most one heal there.
            var useAdditionalLanguage = effectContext.PeerEffects.Any(e => e is AtEndOfTurnColocatedUnitsHealEffect);
            if(useAdditionalLanguage &&
                effectContext.Location != EffectLocation.Planning_Character_Loyalty)
            {
                return new();
            }

            var minAmount = 1;
            var maxAmount = 10;

            var effects = EffectFactoryHelper.GetEffects(
                (int amount) => GetValue(amount, effectContext), 
                minValue, 
                maxValue, 
                (int a) => new AtEndOfTurnColocatedUnitsHealEffect(GetValue(a, effectContext), a, useAdditionalLanguage),
                minAmount, 
                maxAmount);
            return effects.ToList();
        }

        /// <summary>
        /// The base multiplier is looked up by the base card's type. In the loyalty planning
        /// location it is further scaled by MaxLoyaltyEffectValueMultiplier. The result goes
        /// through CalculateValue as though it were strength, so a multiplier of 1 and amount 4
        /// cost the same as 4 strength.
        /// </summary>
        private double GetValue(int amount, EffectSynthesisContext effectContext)
        {
            var costMultiplier = GameParameters.AtEndOfTurnColocatedUnitsHeal_Value_AmountMultiplier[effectContext.BaseCard.CardType];
            if(effectContext.Location == EffectLocation.Planning_Character_Loyalty)
            {
                costMultiplier *= GameParameters.MaxLoyaltyEffectValueMultiplier;
            }

            var cost = UnitService.CalculateValue(amount * costMultiplier);
            return cost;
        }
    }
}
