namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>
/// How a condition card's effects are laid out during synthesis. Each member describes its
/// threat-increase approach.
/// </summary>
public enum ConditionPattern
{
    /// <summary>Pattern that separates removable an non-removable effects into separate effects.</summary>
    Ongoing,
    
    /// <summary>Pattern typically uses a non-intrinsic threat ticking effect to increase the threat.</summary>
    OngoingRemovable,
    
    /// <summary>Pattern typically uses an intrinsic threat ticking effect to increase the threat.</summary>
    TimedRemovable
}
