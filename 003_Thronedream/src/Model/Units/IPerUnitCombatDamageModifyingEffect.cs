using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Immutable;
#nullable disable
namespace Telmetra.Thronedream.Model.Units;

/// <summary>
/// An effect that can modify the damage a single unit will receive in combat from other units.
/// </summary>
internal interface IPerUnitCombatDamageModifyingEffect : IEffect
{
    // Return value to show the effect in combat screen, but only the first time the same card sources it, regardless of unit count.

    /// <summary>
    /// Determines if this effect applies only to combat damage taken by the player.
    /// Decides whether the associated card should appear in the player's card list during combat.
    /// </summary>
    /// <param name="state">The current game state.</param>
    /// <param name="card">The card associated with this effect.</param>
    /// <param name="serviceProvider">The service provider for accessing game services.</param>
    /// <returns>True if the effect applies only to the player's side; otherwise, false.</returns>
    bool EffectsPlayerSide(GameState state, Card card, IServiceProvider serviceProvider);
    /// <summary>
    /// Calculates the damage modifier applied to a specific unit when combat involves other units.
    /// </summary>
    /// <param name="state">The current game state, including all unit and card information.</param>
    /// <param name="card">The card with the targeted unit card on.</param>
    /// <param name="unit">The unit being evaluated for damage modification.</param>
    /// <param name="serviceProvider">A service provider for resolving dependencies during the calculation.</param>
    /// <returns>A signed integer to add on the unit's combat strength.</returns>
    int GetDamageModifier(GameState state, Card card, Card unit, IServiceProvider serviceProvider);    
    /// <summary>
    /// Default interface member, so implementers that don't override it get false. When true and
    /// the effect's own card is the evaluated unit, GetCombatDamageModifier reports int.MinValue
    /// instead of a zero total. This keeps the effect visible even when its modifiers cancel out.
    /// </summary>
    public bool AlwaysShown => false;
}
