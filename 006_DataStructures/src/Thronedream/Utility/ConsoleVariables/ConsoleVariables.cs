/*
 * Creates each console variable class lazily through the service provider and keeps one instance
 * per type. Name lookups and listings rebuild a sorted, case-insensitive map on each call, which
 * forces every found class into existence. Save and Load turn that map into a JSON object of name
 * to value text and back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

/// <summary>
/// Every non-abstract <see cref="IConsoleVariable"/> class of the game's assembly, each made once, on first use,
/// with the services its constructor asks for.
/// </summary>
public sealed class ConsoleVariables : IConsoleVariables
{
    private readonly IServiceProvider ServiceProvider;
    private readonly ImmutableArray<Type> Types;
    /// <summary>
    /// GetOrAdd may run the factory twice under contention, but only one result is stored and
    /// returned.
    /// </summary>
    private readonly ConcurrentDictionary<Type, IConsoleVariable> Instances = new();

    public ConsoleVariables(IServiceProvider serviceProvider) : this(serviceProvider, typeof(ConsoleVariables).Assembly) { }

    internal ConsoleVariables(IServiceProvider serviceProvider, Assembly assembly)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        Types = FindTypes(assembly);
    }

    /// <summary>
    /// Concrete, closed classes only, so ConsoleVariable&lt;T&gt; and the Float, Int and String
    /// bases are left out.
    /// </summary>
    internal static ImmutableArray<Type> FindTypes(Assembly assembly) => assembly.GetTypes()
        .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IConsoleVariable).IsAssignableFrom(t))
        .ToImmutableArray();

    public IReadOnlyList<IConsoleVariable> Variables => ByName().Values.ToList();

    public T GetVar<T>() where T : class, IConsoleVariable => (T)GetVar(typeof(T));

    public IConsoleVariable GetVar(Type type) => Instances.GetOrAdd(type, t =>
    {
        // Constructor arguments come from the provider, so a variable class can ask for services.
        var variable = (IConsoleVariable)ActivatorUtilities.CreateInstance(ServiceProvider, t);
        // Checked on creation so ByName never meets a null key, e.g. a class with neither
        // attribute nor name argument.
        return variable.Name != null ? variable : throw new InvalidOperationException($"{t.FullName} has no name: give it a [ConsoleVar] attribute");
    });

    public IConsoleVariable<float> GetFloat<T>() where T : ConsoleVariableFloat => GetVar<T>();

    public IConsoleVariable<int> GetInt<T>() where T : ConsoleVariableInt => GetVar<T>();

    /// <summary>
    /// A null name ends in KeyNotFoundException rather than an ArgumentNullException from the
    /// dictionary.
    /// </summary>
    public IConsoleVariable GetVar(string name) =>
        ByName().TryGetValue(name ?? "", out var variable) ? variable : throw new KeyNotFoundException($"Unknown console variable '{name}'");

    public void Set(string name, string value) => GetVar(name).SetValue(value);

    public void Reset(string name) => GetVar(name).Reset();

    public void ResetAll()
    {
        foreach (var variable in Variables)
            variable.Reset();
    }

    public void Save(string filePath)
    {
        var values = ByName().ToDictionary(pair => pair.Value.Name, pair => pair.Value.ValueText);
        // GetFullPath comes first so a bare file name still yields a directory to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
        File.WriteAllText(filePath, JsonConvert.SerializeObject(values, Formatting.Indented));
    }

    public void Load(string filePath)
    {
        // A file holding JSON null reads as an empty map and sets nothing.
        var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new();
        // Every name is resolved before any value is set, so an unknown name aborts with nothing
        // changed.
        var variables = values.Select(pair => (Variable: GetVar(pair.Key), pair.Value)).ToList();
        foreach (var (variable, value) in variables)
            variable.SetValue(value);
    }

    private SortedDictionary<string, IConsoleVariable> ByName()
    {
        var byName = new SortedDictionary<string, IConsoleVariable>(StringComparer.OrdinalIgnoreCase);
        // Types forces each found class into being; Instances adds types created only through
        // GetVar(Type), such as classes from another assembly.
        foreach (var variable in Types.Select(type => GetVar(type)).Concat(Instances.Values))
        {
            // Each instance comes twice, once per source, so only a different instance with the
            // same name, ignoring case, throws.
            if (byName.TryGetValue(variable.Name, out var other) && other != variable)
                throw new InvalidOperationException($"{other.GetType().FullName} and {variable.GetType().FullName} are both named '{variable.Name}'");
            byName[variable.Name] = variable;
        }
        return byName;
    }
}
