/*
 * Tests the utility layer: console variables found by reflection in the test assembly, version
 * parsing and ordering, JSON round trips with an interface-typed member, and seeded weighted
 * draws. The four nested console-variable classes set their name and default in different ways, by
 * attribute or in a constructor, and the first test expects all of them to be registered alike.
 * Circle, Drawing and IShape give the serializer a field whose declared type is an interface. The
 * console-variable test also writes to a temporary folder and deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using Xunit;
using Version = Telmetra.Utility.Version;

namespace Thronedream.Tests;

public class UtilityTests
{
    [ConsoleVar("Test_Speed", 1.5f, "A float variable.")]
    private class SpeedConsoleVar : ConsoleVariableFloat { }

    [ConsoleVar("Test_Count", 3, description: "An int variable.")]
    private class CountConsoleVar : ConsoleVariableInt { }

    private class ModeConsoleVar : ConsoleVariableString
    {
        public ModeConsoleVar() : base("Test_Mode", "RANDOM") { }
    }

    /// <summary>
    /// Key and default are set in the constructor body rather than by attribute or base
    /// constructor, yet Test_Level is still expected among the variables with default 4.
    /// </summary>
    private class LevelConsoleVar : ConsoleVariableInt
    {
        public LevelConsoleVar()
        {
            Key = "Test_Level";
            _DefaultValue = 4;
        }
    }

    private interface IShape { }

    private class Circle : IShape
    {
        public double Radius;
    }

    private class Drawing
    {
        public IShape Shape;
        public Version Version;
    }

    [Fact]
    public void ConsoleVariablesAreSetResetSavedAndLoadedByName()
    {
        // Variables are collected from the given assembly, and the provider is empty; the four
        // nested classes here are exactly the ones the next assertions expect.
        var variables = new ConsoleVariables(new ServiceCollection().BuildServiceProvider(), typeof(UtilityTests).Assembly);
        var speed = variables.GetVar<SpeedConsoleVar>();
        Assert.Equal(1.5f, speed.Value);
        // The expected names are sorted by name, so this also pins the order of Variables.
        Assert.Equal(["Test_Count", "Test_Level", "Test_Mode", "Test_Speed"], variables.Variables.Select(v => v.Name));
        Assert.Equal(4, variables.GetInt<LevelConsoleVar>().Value);

        // Lower-case name: the test relies on Set finding Test_Speed regardless of case.
        variables.Set("test_speed", "2.25");
        variables.Set("Test_Count", "7");
        variables.Set("Test_Mode", "CONTROL");
        variables.Set("Test_Level", "5");
        Assert.Equal(2.25f, speed.Value);
        Assert.Equal(7, variables.GetInt<CountConsoleVar>().Value);

        // The folder is not created here, so Save has to create it along with variables.json.
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var file = Path.Combine(folder, "variables.json");
        variables.Save(file);
        // After ResetAll the defaults 1.5, RANDOM and 4 are back, while the saved file still holds
        // 2.25, 7, CONTROL and 5.
        variables.ResetAll();
        Assert.Equal(1.5f, variables.GetFloat<SpeedConsoleVar>().Value);
        Assert.Equal("RANDOM", variables.GetVar<ModeConsoleVar>().Value);
        Assert.Equal(4, variables.GetVar<LevelConsoleVar>().Value);

        // speed is the instance fetched before the save, so Load must write into the existing
        // objects for it to read 2.25 again.
        variables.Load(file);
        Assert.Equal(2.25f, speed.Value);
        Assert.Equal(7, variables.GetVar<CountConsoleVar>().Value);
        Assert.Equal("CONTROL", variables.GetVar<ModeConsoleVar>().Value);
        Assert.Equal(5, variables.GetVar<LevelConsoleVar>().Value);

        variables.Reset("Test_Count");
        Assert.Equal(3, variables.GetVar<CountConsoleVar>().Value);

        Assert.Throws<KeyNotFoundException>(() => variables.Set("No_Such_Variable", "1"));
        Assert.Throws<FormatException>(() => variables.Set("Test_Count", "many"));
        // One known entry and one unknown name: Load throws, and Test_Count stays at 3 rather than
        // taking 9.
        File.WriteAllText(file, "{ \"Test_Count\": \"9\", \"No_Such_Variable\": \"1\" }");
        Assert.Throws<KeyNotFoundException>(() => variables.Load(file));
        Assert.Equal(3, variables.GetVar<CountConsoleVar>().Value);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void VersionsParseAndOrder()
    {
        Assert.Equal(new Version(0, 34, 0), Version.Parse("0.34.0"));
        // A missing patch reads as 0, so 0.12 prints as 0.12.0; a non-numeric part throws
        // FormatException.
        Assert.Equal("0.12.0", Version.Parse("0.12").ToString());
        Assert.Throws<FormatException>(() => Version.Parse("0.x.1"));

        // Parts compare as numbers, not text: 0.5.0 is below 0.10.1, and 0.12.0 sorts after 0.5.0.
        Assert.True(new Version(0, 5, 0) < new Version(0, 10, 1));
        Assert.True(new Version(1, 0, 0) > new Version(0, 99, 99));
        Assert.Equal(["0.5.0", "0.12.0", "0.33.0"], new[] { "0.33.0", "0.5.0", "0.12.0" }.Select(Version.Parse).Order().Select(v => v.ToString()));
        // With includePatch false only major and minor count, so 0.34.0 counts as at least 0.34.2;
        // with true the patch 0 against 2 decides.
        Assert.True(new Version(0, 34, 0).IsGreaterOrEqual(new Version(0, 34, 2), includePatch: false));
        Assert.False(new Version(0, 34, 0).IsGreaterOrEqual(new Version(0, 34, 2), includePatch: true));
    }

    [Fact]
    public void JsonServiceKeepsTheConcreteTypeOfAnInterfaceMember()
    {
        var json = new JsonService();
        // Shape is declared as IShape, so the text must carry enough to rebuild a Circle with
        // radius 2.
        var text = json.Serialize(new Drawing { Shape = new Circle { Radius = 2 }, Version = new Version(0, 34, 0) });

        var drawing = json.Deserialize<Drawing>(text);
        Assert.Equal(2, Assert.IsType<Circle>(drawing.Shape).Radius);
        Assert.Equal(new Version(0, 34, 0), drawing.Version);
        // ContainsKey and the keyed Deserialize read the Version member straight from the
        // serialized text.
        Assert.True(json.ContainsKey(text, nameof(Drawing.Version)));
        Assert.False(json.ContainsKey(text, "Missing"));
        Assert.Equal(new Version(0, 34, 0), json.Deserialize<Version>(text, nameof(Drawing.Version)));
    }

    [Fact]
    public void ProbabilityServiceRepeatsItsDrawsForOneSeed()
    {
        var service = new ProbabilityService();
        // Index 1 has weight 0 and must never be drawn.
        var weights = new List<double> { 1, 0, 3, 2 };
        List<int> Draw(int seed)
        {
            var random = new ImmutableRandom(seed);
            // random is passed by ref, so each call can move it on; fifty draws from one seed must
            // repeat exactly.
            return Enumerable.Range(0, 50).Select(_ => service.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random))).ToList();
        }

        var draws = Draw(42);
        Assert.Equal(draws, Draw(42));
        Assert.NotEqual(draws, Draw(43));
        Assert.DoesNotContain(1, draws);
        // With every weight zero the first outcome, index 0, is returned.
        Assert.Equal(0, service.WeightedOutcomeDefaultFirst([0.0, 0.0], 0.7));
    }
}
