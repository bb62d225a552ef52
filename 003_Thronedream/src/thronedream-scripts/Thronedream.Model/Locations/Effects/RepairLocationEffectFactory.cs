/*
 * Generates RepairLocationEffect candidates with amounts from 1 to 64, each valued by the unit
 * service from the amount times a game parameter. Candidates are kept only if their value lies
 * within [minValue, maxValue].
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Units;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class RepairLocationEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly IUnitService UnitService;

        public RepairLocationEffectFactory(IGameParameters gameParameters, IUnitService unitService)
        {
            GameParameters = gameParameters;
            UnitService = unitService;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // No candidates are produced if any peer effect is mutually exclusive on action cards.
            // RepairLocationEffect is one of these, so a card gets at most one.
            if (effectContext.PeerEffects.Any(e => e is IMutuallyExclusiveEffectOnActionCards))
            {
                return new List<IEffect>();
            }
            return EffectFactoryHelper.GetEffects(a => GetValue(a), minValue, maxValue,
                amount => new RepairLocationEffect(GetValue(amount), amount), minAmount: 1, maxAmount: 64).ToList();
        }

        /// <summary>
        /// The value is CalculateValue(amount × RepairLocationEffect_Value_AmountMultiplier).
        /// Unlike the damage factories, the result is not negated.
        /// </summary>
        private double GetValue(int amount)
        {
            return UnitService.CalculateValue(amount * GameParameters.RepairLocationEffect_Value_AmountMultiplier);
        }
    }
}
