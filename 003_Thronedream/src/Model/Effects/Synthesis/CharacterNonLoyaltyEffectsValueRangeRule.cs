/*
 * Gives the range for a character's next non-loyalty effect: both card bounds are shrunk by
 * dividing by one plus the matching loyalty multiplier, then the value already accrued is
 * subtracted.
 */
namespace Telmetra.Thronedream.Model.Effects.Synthesis;

using AllValues = (double, double);

internal class CharacterNonLoyaltyEffectsValueRangeRule : IEffectValueRangeRule
{
    private readonly IGameParameters GameParameters;
    
    public CharacterNonLoyaltyEffectsValueRangeRule(IGameParameters gameParameters)
    {
        GameParameters = gameParameters;
    }
    
    public AllValues CalculateValueRangeOfNextEffect(EffectValueParameters parameters)
    {
        double loyaltyAdjustedMinimum = parameters.MinValue
            / (1.0 + GameParameters.LoyaltyEffectMinValueRatioMultiplier);
        double loyaltyAdjustedMaximum = parameters.MaxValue
            / (1.0 + GameParameters.LoyaltyEffectMaxValueRatioMultiplier);
        // A MaxValue of 10, a multiplier of 0.25 and an accrued value of 3 give 10 / 1.25 - 3 = 5.
        return (MinNext: loyaltyAdjustedMinimum - parameters.AccruedValue,
            MaxNext: loyaltyAdjustedMaximum - parameters.AccruedValue);
    }
}
