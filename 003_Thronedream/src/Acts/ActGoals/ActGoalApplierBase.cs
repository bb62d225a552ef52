/*
 * Turns a synthesized act goal core into a goal condition on the game state, and derives console
 * variable keys and defaults from attributes placed on concrete subclasses. ApplyGoalAsync wraps
 * ApplyGoal, and by default ApplyGoal passes straight to the subclass's ApplyGoalUnenriched.
 * Subclasses record their goal through AddGoalToState, which can wrap it in a win constraint sized
 * by a location-count variable resolved from the service provider at construction. Each console
 * variable base reads its attribute from the runtime type in its constructor. It builds the key
 * from T's name without the "ActGoal" suffix, plus the attribute's variant and, where given, its
 * act number.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Acts.Goals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Acts;

internal abstract class ActGoalApplierBase<T> : IActGoalApplier<T> where T : IActGoalCore
{
    public abstract IReadOnlyList<string> ActGoalIdentifiers { get; }
    /// <summary>
    /// Resolved once in the constructor and read on every win-constrained goal, so all goals from
    /// one applier share the same variable instance.
    /// </summary>
    private readonly Goals.ExpandDomainActGoalApplier.NumLocationsParamAct2 NumLocationsParam;

    public ActGoalApplierBase(IServiceProvider serviceProvider)
    {
        // GetRequiredService throws if the variable is not registered, so a missing registration
        // fails when the applier is built, not when a goal is applied.
        this.NumLocationsParam = serviceProvider.GetRequiredService<Goals.ExpandDomainActGoalApplier.NumLocationsParamAct2>();
    }

    /// <summary>
    /// Completes synchronously through Task.FromResult. Subclasses that need real asynchronous work
    /// override this method.
    /// </summary>
    public virtual Task<GameState> ApplyGoalAsync(GameState state, T actGoalCore, bool withWinConstraint)
    {
        return Task.FromResult(ApplyGoal(state, actGoalCore, withWinConstraint));
    }

    /// <summary>
    /// The default adds no enrichment and delegates to the subclass's ApplyGoalUnenriched.
    /// </summary>
    protected virtual GameState ApplyGoal(GameState state, T actGoalCore, bool withWinConstraint)
    {
        return ApplyGoalUnenriched(state, actGoalCore, withWinConstraint);
    }

    protected GameState AddGoalToState(GameState state, IActGoal actGoal, bool withWinConstraint)
    {
        if (withWinConstraint)
        {
            // The float variable is cast to int, which truncates toward zero, so a value of 3.7
            // gives a constraint of 3.
            var actGoalWithWinConstraint = new WithWinConstraintActGoal(actGoal, (int)this.NumLocationsParam.Value);
            return state.WithAct(state.Act.WithGoalCondition(actGoalWithWinConstraint));
        }
        else
        {
            return state.WithAct(state.Act.WithGoalCondition(actGoal));
        }
    }

    public abstract T SynthesizeCore(GameState state, string actGoalIdentifier);

    public abstract GameState ApplyGoalUnenriched(GameState state, T actGoalCore, bool withWinConstraint);

    /// <summary>
    /// Holds one float variable per act plus a separate one kept alongside for the win-constraint
    /// case.
    /// </summary>
    protected readonly struct ParameterByActAndWinConstraint
    {
        public readonly System.Collections.Immutable.ImmutableArray<ConsoleVariableFloat> ValuesByAct;
        public readonly ConsoleVariableFloat LastActWithWinConstraint;

        public ParameterByActAndWinConstraint(ImmutableArray<ConsoleVariableFloat> valuesByAct, ConsoleVariableFloat lastActWithWinConstraint)
        {
            this.ValuesByAct = valuesByAct;
            this.LastActWithWinConstraint = lastActWithWinConstraint;
        }
    }

    /// <summary>
    /// The array is built in act order, so act N sits at index N-1; act 1 is at index 0.
    /// </summary>
    protected ParameterByActAndWinConstraint CreateParameterByActAndWinConstraint(ConsoleVariableFloat act1Var, ConsoleVariableFloat act2Var, ConsoleVariableFloat act3Var, ConsoleVariableFloat lastActWithWinConstraint)
    {
        return new ParameterByActAndWinConstraint(
            new[] { act1Var, act2Var, act3Var }.ToImmutableArray(),
            lastActWithWinConstraint);
    }
}

/// <summary>
/// Inherited = false means a concrete console variable class must carry this attribute itself,
/// because one on a base class is not found. AllowMultiple = false guarantees GetCustomAttribute
/// sees at most one.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ActGoalCompletionThreatDeltaByActAttribute : Attribute
{
    public int TurnsDelta { get; }
    public int ActNumber { get; }
    public string Variant { get; }

    public ActGoalCompletionThreatDeltaByActAttribute(
        int turnsDelta,
        int actNumber,
        string variant = null)
    {
        this.TurnsDelta = turnsDelta;
        this.ActNumber = actNumber;
        this.Variant = variant;
    }
}

internal abstract class ActGoalCompletionThreatDeltaConsoleVar<T> : ConsoleVariableInt where T : IActGoal
{
    /// <summary>
    /// With T named CaptureActGoal and Variant "Hard", the result is "CaptureHard". A type name
    /// without the suffix is kept whole.
    /// </summary>
    private static string GetGoalTypeName(ActGoalCompletionThreatDeltaByActAttribute attr)
    {
        var typeName = typeof(T).Name;
        if (typeName.EndsWith("ActGoal"))
        {
            // The range slice drops the last seven characters, which are exactly "ActGoal".
            typeName = typeName[..^"ActGoal".Length];
        }

        if (attr.Variant != null)
        {
            typeName += attr.Variant;
        }
        return typeName;
    }

    private static string GetKey(ActGoalCompletionThreatDeltaByActAttribute attr)
    {
        // Example: CaptureActGoal with no variant in act 2 gives
        // "Act_ThreatCompletionDelta_Capture_Act2".
        return $"Act_ThreatCompletionDelta_{GetGoalTypeName(attr)}_Act{attr.ActNumber}";
    }

    public ActGoalCompletionThreatDeltaConsoleVar()
    {
        // GetType() is the concrete subclass, which must carry the attribute. Without it attr is
        // null and the key building below throws.
        var attr = (ActGoalCompletionThreatDeltaByActAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActGoalCompletionThreatDeltaByActAttribute));

        Key = GetKey(attr);
        _DefaultValue = attr.TurnsDelta;
        this.Description = $"The act completion threat value change for {GetGoalTypeName(attr)} in Act {attr.ActNumber}, as the number of turns to advance or retreat on the threat curve.";
    }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ActGoalParam : Attribute, IActGoalParam
{
    public float Value { get; }

    public string Variant { get; }

    public string Description { get; }

    public ActGoalParam(float value, string variant = null, string description = null)
    {
        Value = value;
        Variant = variant;
        Description = description;
    }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ActGoalParamByActAttribute : Attribute, IActGoalParamByAct
{
    public float Value { get; }
    public int ActNumber { get; }

    public string Variant { get; }

    public string Description { get; }

    public ActGoalParamByActAttribute(float value, int actNumber, string variant = null, string description = null)
    {
        Value = value;
        ActNumber = actNumber;
        Variant = variant;
        Description = description;
    }
}

internal abstract class ActGoalParamsConsoleVar<T> : ConsoleVariableFloat where T : IActGoal
{
    private static string GetGoalTypeName(IActGoalParam attr)
    {
        var typeName = typeof(T).Name;
        if (typeName.EndsWith("ActGoal"))
        {
            typeName = typeName[..^"ActGoal".Length];
        }

        if (attr.Variant != null)
        {
            typeName += attr.Variant;
        }
        return typeName;
    }

    private static string GetKey(IActGoalParam attr, Type type)
    {
        // Removes "Param", "Act1", "Act2" and "Act3" anywhere in the concrete class name, even
        // inside words. For example, RadiusAct2Param becomes "Radius", while a name containing
        // "Parameter" would keep only "eter".
        var name = type.Name.Replace("Param", string.Empty).Replace("Act1", string.Empty).Replace("Act2", string.Empty).Replace("Act3", string.Empty);

        if (!string.IsNullOrEmpty(attr.Variant))
        {
            // The variant is stripped from the class name because GetGoalTypeName already appends
            // it to the goal segment of the key.
            name = name.Replace(attr.Variant, string.Empty);
        }

        if (attr is IActGoalParamByAct byAct)
        {
            // Example: T CaptureActGoal, class RadiusAct2Param, act 2, no variant gives
            // "Act_Param_Capture_Act2_Radius".
            return $"Act_Param_{GetGoalTypeName(attr)}_Act{byAct.ActNumber}_{name}";
        }

        return $"Act_Param_{GetGoalTypeName(attr)}_{name}";
    }

    public ActGoalParamsConsoleVar(string description = null)
    {
        // ActGoalParam is checked first, so it wins if a class carries both attributes. If it
        // carries neither, attr is null and GetKey throws.
        var attr = (IActGoalParam)Attribute.GetCustomAttribute(GetType(), typeof(ActGoalParam))
            ?? (IActGoalParam)Attribute.GetCustomAttribute(GetType(), typeof(ActGoalParamByActAttribute));

        Key = GetKey(attr, GetType());
        _DefaultValue = attr.Value;
        // A description passed to the constructor takes priority over the attribute's description.
        Description = description?? attr.Description;
    }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ActGoalThreatIncreaseMultiplierByActAttribute : Attribute
{
    public double Multiplier { get; }
    public int ActNumber { get; }
    public string Variant { get; }

    public ActGoalThreatIncreaseMultiplierByActAttribute(
        double multiplier,
        int actNumber,
        string variant = null)
    {
        this.Multiplier = multiplier;
        this.ActNumber = actNumber;
        this.Variant = variant;
    }
}

internal abstract class ActGoalThreatIncreaseModifierConsoleVar<T> : ConsoleVariableFloat where T : IActGoal
{
    private static string GetGoalTypeName(ActGoalThreatIncreaseMultiplierByActAttribute attr)
    {
        var typeName = typeof(T).Name;
        if (typeName.EndsWith("ActGoal"))
        {
            typeName = typeName[..^"ActGoal".Length];
        }

        if (attr.Variant != null)
        {
            typeName += attr.Variant;
        }
        return typeName;
    }

    private static string GetKey(ActGoalThreatIncreaseMultiplierByActAttribute attr)
    {
        return $"Act_ThreatIncreaseModifier_{GetGoalTypeName(attr)}_Act{attr.ActNumber}";
    }

    public ActGoalThreatIncreaseModifierConsoleVar()
    {
        var attr = (ActGoalThreatIncreaseMultiplierByActAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActGoalThreatIncreaseMultiplierByActAttribute));

        Key = GetKey(attr);
        // The multiplier is stored as a percentage change from the standard rate. A multiplier of
        // 1.25 gives a default of 25, and 0.8 gives about -20.
        _DefaultValue = ((float)attr.Multiplier - 1) * 100;
        this.Description = $"The per turn threat value increase modifier for {GetGoalTypeName(attr)} in Act {attr.ActNumber}, as a percentage of the standard value increase.";
    }

    /// <summary>
    /// This reverses the stored conversion: a Value of 25 gives 1.25, and 0 gives 1, the standard
    /// increase.
    /// </summary>
    public double Multiplier
    {
        get { return 1 + Value / 100d; }
    }
}
