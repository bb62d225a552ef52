namespace Telmetra.Thronedream.Model.Effects.Synthesis;

/// <summary>Identifies the location of an effect on a card or in the game (for dependency cards).</summary>
internal enum EffectLocation
{
    // WARNING: New elements must be appended, not added, to avoid breaking cached API calls.
    
    // Threat cards
    Threat_Unit,
    /// <summary>
    /// Values come implicitly from declaration order starting at 0, e.g. Threat_Unit is 0 and
    /// Threat_Action is 1. Inserting or reordering shifts every later value.
    /// </summary>
    Threat_Action,
    Threat_ConditionLocal_Ongoing,
    Threat_ConditionLocal_Ongoing_Removable,
    Threat_ConditionLocal_OnTimer,
    Threat_ConditionLocal_Removal,
    Threat_ConditionGlobal_Ongoing,
    Threat_ConditionGlobal_Ongoing_Removable,
    Threat_ConditionGlobal_OnTimer,
    Threat_ConditionGlobal_Removal,
    
    // Planning cards
    Planning_Unit,
    Planning_Location,
    Planning_Location_Secondary,
    Planning_Character,
    Planning_Character_Loyalty,
    Planning_Action,
    Planning_ConditionLocal,
    Planning_ConditionGlobal,
    
    // Event cards
    Event_LoyaltyEffect,
    Event_Positive,
    Event_Negative,
    Event_PositiveAndNegative,
    Event_Positive_Pivotal,
    Event_Negative_Pivotal,
    Event_PositiveAndNegative_Pivotal,
}
