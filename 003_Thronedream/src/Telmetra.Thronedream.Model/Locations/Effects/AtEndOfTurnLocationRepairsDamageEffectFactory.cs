/*
 * Generates candidate Rebuilds X effects for synthesis, valuing each X as
 * UnitService.CalculateValue of X times a console multiplier (default 1.7). The multiplier's
 * variable object is fetched once in the constructor, but its Value is read on each GetValue call.
 * No candidates are produced when peers include loyalty-modifier effects or any aggressively
 * themed effect. Slot and peers must match: the planning character loyalty slot gets a rebuild
 * only when a rebuild peer already exists, and other slots only when none does.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class AtEndOfTurnLocationRepairsDamageEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly IUnitService UnitService;
        private readonly ValueMultiplierConsoleVar ValueMultiplier;

        [ConsoleVar("Locations_Rebuild_ValueMultiplier", 1.7f,
            "Multiplier for the value/cost of the Rebuild effect (per X).")]
        private class ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
        }

        public AtEndOfTurnLocationRepairsDamageEffectFactory(IGameParameters gameParameters, IUnitService unitService, IConsoleVariables consoleVariables)
        {
            GameParameters = gameParameters;
            UnitService = unitService;
            ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            if (effectContext.PeerEffects.Any(
                e => e is CharacterInitialLoyaltyModifierEffect
                    || e is ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect
                    || IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
            {
                return new List<IEffect>();
            }

            // Avoid long text by just adding it in one location.
            bool useAdditionalLanguage = effectContext.PeerEffects.Any(e => e is AtEndOfTurnLocationRepairsDamageEffect);
            bool isPlanningLocation = effectContext.Location == EffectLocation.Planning_Character_Loyalty;

            // The two flags must agree. A planning slot with no rebuild peer, or a non-planning
            // slot with one, yields nothing. A planning loyalty card therefore gets a rebuild only
            // as an addition to an existing one, written in the '+X' form.
            if (useAdditionalLanguage != isPlanningLocation)
            {
                return new List<IEffect>();
            }

            return EffectFactoryHelper.GetEffects(
                GetValue,
                minValue,
                maxValue,
                amount => new AtEndOfTurnLocationRepairsDamageEffect(GetValue(amount), amount, useAdditionalLanguage),
                1,
                32).ToList();
        }

        public AtEndOfTurnLocationRepairsDamageEffect CreateAdditionalAtSpecificLocation(int specificLocationID)
        {
            // Builds a fixed one-point rebuild tied to the given location, valued at a quarter of
            // GetValue(1). With the default multiplier, that is a quarter of CalculateValue(1.7).
            return new AtEndOfTurnLocationRepairsDamageEffect(GetValue(1) * 0.25, 1, useAdditionalLanguage: false, specificLocationID: specificLocationID);
        }

        private double GetValue(int amount)
        {
            return UnitService.CalculateValue(amount * ValueMultiplier.Value);
        }
    }
}
