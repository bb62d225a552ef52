/*
 * Immutable inputs for an IEffectValueRangeRule, built by EffectSynthesisService at each step of
 * its search.
 */
namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    class EffectValueParameters
    {
        /// <summary>
        /// Effects still to place, counting the next one.
        /// </summary>
        public readonly int NumEffects;
        public readonly double MinValue;
        public readonly double MaxValue;
        public readonly double AccruedValue;
        /// <summary>
        /// True when the synthesis call was given an additional-effects callback.
        /// </summary>
        public readonly bool HasGenerateAdditionalEffects;
        public readonly bool IsInMidGame;

        public EffectValueParameters( int numEffects, double minValue, double maxValue, double accruedValue, bool hasGenerateAdditionalEffects, 
            bool isInMidGame )
        {
            this.NumEffects = numEffects;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.AccruedValue = accruedValue;
            this.HasGenerateAdditionalEffects = hasGenerateAdditionalEffects;
            this.IsInMidGame = isInMidGame;
        }
    }
}
