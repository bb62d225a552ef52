using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Utility.ConsoleStats;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    /// <summary>
    /// Console command that lists the injected stats sorted by name, as name = value with an
    /// optional description. The stat list is copied once in the constructor, so stats added to the
    /// source later are not shown, while each value is read again on every run.
    /// </summary>
    internal class ShowStatsCommand : ConsoleCommand
    {
        private readonly IReadOnlyList<IConsoleStat> ConsoleStats;

        public ShowStatsCommand(IEnumerable<IConsoleStat> consoleStats) : base(null, true, "Lists the stats the game reports.")
        {
            ConsoleStats = consoleStats.ToList();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            yield return "Stats:";
            foreach (var stat in ConsoleStats.OrderBy(s => s.Name))
            {
                yield return string.IsNullOrEmpty(stat.Description)
                    ? $"\n{stat.Name} = {stat.Value}"
                    : $"\n{stat.Name} = {stat.Value} - {stat.Description}";
            }
        }
    }
}
