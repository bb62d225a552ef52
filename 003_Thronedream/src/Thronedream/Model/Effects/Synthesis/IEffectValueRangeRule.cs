namespace Telmetra.Thronedream.Model.Effects.Synthesis;

/// <summary>
/// A policy procedure that determines the possible effect value range.
/// </summary>
/// <remarks>
/// Constrains the effect factory choices and causes the values of the effects on a card to vary enough not to seem repetitive.
/// </remarks>
internal interface IEffectValueRangeRule
{
    /// <summary>
    /// Returns the range of possible values that the synthesized effect might have, given the
    /// effect context and the desired min and max value.
    /// </summary>
    (double, double) CalculateValueRangeOfNextEffect(EffectValueParameters parameters);
}
