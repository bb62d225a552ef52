/*
 * Console command that lists each command the console service exposes with ShowInConsole set,
 * sorted by name and one per line. A description is added only when it is neither null nor empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class ShowCommandsCommand : ConsoleCommand
    {
        private readonly IConsoleService ConsoleService;

        public ShowCommandsCommand(IConsoleService consoleService) : base("ShowCommands", true, "Lists the console commands.")
        {
            ConsoleService = consoleService;
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            yield return "Commands:";
            // OrderBy uses the default string comparer, which is culture-sensitive.
            foreach (var command in ConsoleService.Commands.Where(c => c.ShowInConsole).OrderBy(c => c.Command))
            {
                yield return string.IsNullOrEmpty(command.Description)
                    ? $"\n{command.Command}"
                    : $"\n{command.Command} - {command.Description}";
            }
        }
    }
}
