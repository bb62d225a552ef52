/*
 * Console command that loads the console variables from a file in the user data folder. The
 * optional argument names the file. Otherwise it uses the default name it shares with
 * SaveVariablesCommand, so both commands use ConsoleVariables.json unless told otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    internal class LoadVariablesCommand : ConsoleCommand
    {
        private readonly IConsoleVariables ConsoleVariables;
        private readonly IUserDataParameters UserDataParameters;

        public LoadVariablesCommand(IConsoleVariables consoleVariables, IServiceProvider serviceProvider) : base(null, true, "Loads the console variables from a file in the user data folder: LoadVariables [file name].")
        {
            ConsoleVariables = consoleVariables;
            UserDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            // An absolute path given as the argument replaces the folder, since Path.Combine keeps
            // only the last rooted part.
            var filePath = Path.Combine(UserDataParameters.UserDataFolder, args.Length > 0 ? args[0] : SaveVariablesCommand.DefaultFileName);
            ConsoleVariables.Load(filePath);
            yield return $"Console variables loaded from {filePath}";
        }
    }
}
