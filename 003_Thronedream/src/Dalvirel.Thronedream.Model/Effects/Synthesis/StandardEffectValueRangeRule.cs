/*
 * Works out the value range allowed for the next effect from the card's total range, the value
 * already accrued and how many effects remain. It first sets bounds for any single effect. It then
 * narrows them when one or two effects remain, so the total can still land in range, and finally
 * clamps the result to the single-effect bounds.
 */
using Telmetra.Thronedream.Model.Cards.Generation;
using System;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    class StandardEffectValueRangeRule : IEffectValueRangeRule
    {
        private readonly IProgressionService ProgressionService;

        public StandardEffectValueRangeRule( IProgressionService progressionService )
        {
            this.ProgressionService = progressionService;
        }

        public (double, double) CalculateValueRangeOfNextEffect( EffectValueParameters parameters )
        {
            double maxCardValue = parameters.MaxValue;
            double minCardValue = parameters.MinValue;
            double accruedValue = parameters.AccruedValue;
            int numEffects = parameters.NumEffects;
            bool generateAdditionalEffects = parameters.HasGenerateAdditionalEffects;

            double minOtherEffectValue;
            double maxOtherEffectValue;
            // For a positive card, one effect may go up to half the card range past the maximum,
            // and below zero only in mid-game. Min 2 and max 6 give 0..8, or -1..8 in mid-game,
            // since min(2, -1) = -1.
            if ( maxCardValue > 0 )
            {
                if ( parameters.IsInMidGame )
                {
                    minOtherEffectValue = Math.Min(minCardValue, -minCardValue * 0.5);
                }
                else
                {
                    minOtherEffectValue = 0;
                }

                double cardValueRange = maxCardValue - minCardValue;
                double cardValueOverBase = cardValueRange * 0.5;
                maxOtherEffectValue = maxCardValue + cardValueOverBase;
            }
            else
            {
                // For a card with no positive value, each effect stays between the card minimum
                // and 0.
                minOtherEffectValue = minCardValue;
                maxOtherEffectValue = 0;
            }

            double minEffectValue;
            double maxEffectValue;
            if ( numEffects == 1 && !generateAdditionalEffects )
            {
                minEffectValue = minCardValue - accruedValue;
                maxEffectValue = maxCardValue - accruedValue;
            }
            else if ( numEffects == 2 && !generateAdditionalEffects )
            {
                // Leaves room for the other effect's whole span: min 2, max 6, accrued 0, not
                // mid-game give -6..6, which the clamp below turns into 0..6.
                minEffectValue = minCardValue - accruedValue - maxOtherEffectValue;
                maxEffectValue = maxCardValue - accruedValue - minOtherEffectValue;
            }
            else
            {
                // With three or more effects, or with a callback adding more, only the
                // single-effect bounds apply.
                minEffectValue = minOtherEffectValue;
                maxEffectValue = maxOtherEffectValue;
            }

            minEffectValue = Math.Max(minEffectValue, minOtherEffectValue);
            maxEffectValue = Math.Min(maxEffectValue, maxOtherEffectValue);

            return (minEffectValue, maxEffectValue);
        }
    }
}
