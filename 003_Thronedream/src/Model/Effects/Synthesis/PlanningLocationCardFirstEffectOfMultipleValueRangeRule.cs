/*
 * Caps the first of several effects on a planning location card at 65% of the remaining value,
 * raised to the supplies generation value but never above what remains; the minimum is zero.
 */
using System;

using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Effects.Synthesis;

using AllValues = (double, double);

/// <summary>
/// LocationCards will always be planning cards, and always be
/// the first planning card of the game.
/// </summary>
internal class PlanningLocationCardFirstEffectOfMultipleValueRangeRule : IEffectValueRangeRule
{
    private readonly double MaxResourceGenEffectCost;
    
    public PlanningLocationCardFirstEffectOfMultipleValueRangeRule(IGameParameters gameParameters)
    {
        MaxResourceGenEffectCost = gameParameters.ResourceGenerationUnitValue[Resource.Supplies];
    }
    
    public AllValues CalculateValueRangeOfNextEffect(
        EffectValueParameters parameters)
    {
        double remainingMaxValue = parameters.MaxValue - parameters.AccruedValue;
        
        // With a supplies value of 4, a remaining value of 10 gives 6.5, 5 gives 4, and 3 gives 3.
        double maxNext = Math.Min(
            remainingMaxValue,
             Math.Max(MaxResourceGenEffectCost, remainingMaxValue * 0.65));
        return (MinNext: 0.0, MaxNext: maxNext); 
    }
}
