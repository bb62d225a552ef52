using System.Collections.Generic;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    /// <summary>
    /// Console command ShowVariables that lists the console variables in the order Variables yields
    /// them, one per line as name = value. The description is added after a dash only when it is
    /// neither null nor empty. Unlike ShowStats and ShowCommands, it does not sort.
    /// </summary>
    internal class ShowConsoleVariablesCommand : ConsoleCommand
    {
        private readonly IConsoleVariables ConsoleVariables;

        public ShowConsoleVariablesCommand(IConsoleVariables consoleVariables) : base("ShowVariables", true, "Lists the console variables and their values.")
        {
            ConsoleVariables = consoleVariables;
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            yield return "Console variables:";
            foreach (var variable in ConsoleVariables.Variables)
            {
                yield return string.IsNullOrEmpty(variable.Description)
                    ? $"\n{variable.Name} = {variable.ValueText}"
                    : $"\n{variable.Name} = {variable.ValueText} - {variable.Description}";
            }
        }
    }
}
