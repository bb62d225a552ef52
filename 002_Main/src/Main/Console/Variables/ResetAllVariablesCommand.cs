using System.Collections.Generic;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    /// <summary>
    /// Console command that calls ResetAll on the console variables, ignoring any arguments, and
    /// then confirms in one line.
    /// </summary>
    internal class ResetAllVariablesCommand : ConsoleCommand
    {
        private readonly IConsoleVariables ConsoleVariables;

        public ResetAllVariablesCommand(IConsoleVariables consoleVariables) : base(null, true, "Resets every console variable to its default value.")
        {
            ConsoleVariables = consoleVariables;
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            ConsoleVariables.ResetAll();
            yield return "All console variables reset.";
        }
    }
}
