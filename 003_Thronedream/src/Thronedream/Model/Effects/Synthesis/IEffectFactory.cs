namespace Telmetra.Thronedream.Model.Effects.Synthesis;

/// <summary>
/// Creates one or more effects from a synthesized session.
/// </summary>
internal interface IEffectFactory
{
    /// <summary>
    /// Returns a mutable list of effects for the given value range and context.
    /// </summary>
    List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext);
}
