namespace Telmetra.Thronedream.Utility.ConsoleStats;

/// <summary>A value the game reports for the console to show.</summary>
public interface IConsoleStat
{
    string Name { get; }
    string Description { get; }
    object Value { get; }
}
