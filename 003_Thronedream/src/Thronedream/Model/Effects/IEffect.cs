using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Effects;

/// <summary>An effect is an operation that modifies a card or the game in some conditional way.</summary>
public interface IEffect
{
    /// <summary>The value of an effect is a range from -1.0 - 1.0.</summary>
    /// <remarks>Mostly offensive role result in positive EV and mostly defensive roles result in negative EV.</remarks>
    double Value { get; }
    
    /// <summary>Indicates whether the effect is the same or very similar.</summary>
    /// <remarks>If so, the effect won't be selected during synthesis.</remarks>
    bool IsSimilarTo(IEffect other);
    
    /// <summary>Returns a descriptive text for the effect.</summary>
    string GetDescription(EffectContext context);
    
    /// <summary>Returns explanation texts of the effect for the player.</summary>
    IReadOnlyList<string> GetPlayerExplanation(EffectContext context);
    
    /// <summary>
    /// Produces the core form of this effect for the given context.
    /// </summary>
    IEffectCore ToEffectCore(EffectContext context);
}
