/*
 * Offers movement bonuses of +1 and, when the cap allows it, +2, but only once the turn number
 * reaches MinTurn and only if no peer movement modifier exists. Each bonus's value is read
 * directly from a console variable, +1 from Movement2Value and +2 from Movement3Value, and
 * candidates whose value falls outside [minValue, maxValue] are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitMovementModifierEffectFactory : IEffectFactory
{
    [ConsoleVar("Units_Movement_EffectWeightMultiplier", 3f, "The weight of the unit movement modifier effect when synthesizing effects (multiplier on the base). Requires game restart to take effect.")]
    public class EffectWeightConsoleVar : ConsoleVariableFloat { }

    [ConsoleVar("Units_Movement_ValueOf2", 1.5f, "The value of a unit having movement 2.")]
    private class Movement2Value_ConsoleVar : ConsoleVariableFloat { }
    private readonly Movement2Value_ConsoleVar Movement2Value;

    [ConsoleVar("Units_Movement_ValueOf3", 4.5f, "The value of a unit having movement 3.")]
    private class Movement3Value_ConsoleVar : ConsoleVariableFloat { }
    private readonly Movement3Value_ConsoleVar Movement3Value;

    [ConsoleVar("Units_Movement_Max", 3, "The maximum movement a unit can have (min 1, max 3).")]
    private class MaxMovement_ConsoleVar : ConsoleVariableInt { }
    private readonly MaxMovement_ConsoleVar MaxMovement;

    [ConsoleVar("Units_Movement_MinTurnBeforeMovementBonusEffects", 6, "The minimum turn number before a unit movement modifier effect can be generated.")]
    private class MinTurnConsoleVar : ConsoleVariableInt { }
    private readonly MinTurnConsoleVar MinTurn;

    private readonly IGameParameters GameParameters;

    public UnitMovementModifierEffectFactory(IGameParameters gameParameters, IConsoleVariables consoleVariables)
    {
        GameParameters = gameParameters;
        Movement2Value = consoleVariables.GetVar<Movement2Value_ConsoleVar>();
        Movement3Value = consoleVariables.GetVar<Movement3Value_ConsoleVar>();
        MaxMovement = consoleVariables.GetVar<MaxMovement_ConsoleVar>();
        MinTurn = consoleVariables.GetVar<MinTurnConsoleVar>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        var effects = new List<IEffect>();
        // With the default of 6, turns 1 through 5 yield no movement candidates.
        if (effectContext.State.NumTurn < MinTurn.Value)
        {
            return effects;
        }
        if (effectContext.PeerEffects.Any(e => e is UnitMovementModifierEffect))
        {
            return effects;
        }
        // The loop bound is clamped to 1..2: a MaxMovement of 3 gives 2, a value of 2 gives 1, a
        // value of 5 gives 2, and a value of 1 gives max(1, 0) = 1, so +1 is still offered.
        var max = Math.Max(1, Math.Min(2, MaxMovement.Value - 1));
        for (int i = 1; i <= max; i++)
        {
            // The loop only reaches i of 1 or 2, so every i other than 1 maps to the movement-3
            // value.
            var movementValue = i == 1 ? Movement2Value.Value : Movement3Value.Value;
            // With the defaults 1.5 and 4.5, a range of minValue 1 and maxValue 3 keeps only the
            // +1 bonus.
            if (movementValue < minValue || movementValue > maxValue)
            {
                continue;
            }
            effects.Add(new UnitMovementModifierEffect(movementValue, i));
        }
        return effects;
    }
}
