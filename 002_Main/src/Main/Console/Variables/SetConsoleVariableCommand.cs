using System.Collections.Generic;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    /// <summary>
    /// Console command Set that assigns a console variable from the arguments after its name or,
    /// given a name alone, resets it. It then echoes the variable's current name and value.
    /// </summary>
    internal class SetConsoleVariableCommand : ConsoleCommand
    {
        private readonly IConsoleVariables ConsoleVariables;

        public SetConsoleVariableCommand(IConsoleVariables consoleVariables) : base("Set", true, "Sets a console variable: Set <name> <value>. Without a value, resets it to its default.")
        {
            ConsoleVariables = consoleVariables;
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            if (args.Length == 0)
            {
                yield return "Usage: Set <name> <value>";
                yield break;
            }

            if (args.Length == 1)
                ConsoleVariables.Reset(args[0]);
            else
                ConsoleVariables.Set(args[0], string.Join(" ", args[1..]));

            // Reads the variable back, so the echo shows the stored value text.
            var variable = ConsoleVariables.GetVar(args[0]);
            yield return $"{variable.Name} = {variable.ValueText}";
        }
    }
}
