/*
 * Console command that writes the console variables to a file in the user data folder, named by
 * the optional argument or by DefaultFileName. LoadVariablesCommand reads the same constant, so a
 * save and a load without arguments use the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Main.Console.Variables
{
    internal class SaveVariablesCommand : ConsoleCommand
    {
        /// <summary>
        /// Changing this renames the default file for both saving and loading.
        /// </summary>
        public const string DefaultFileName = "ConsoleVariables.json";

        private readonly IConsoleVariables ConsoleVariables;
        private readonly IUserDataParameters UserDataParameters;

        public SaveVariablesCommand(IConsoleVariables consoleVariables, IServiceProvider serviceProvider) : base(null, true, "Saves the console variables to a file in the user data folder: SaveVariables [file name].")
        {
            ConsoleVariables = consoleVariables;
            UserDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            // Only the first argument is used; any further arguments are ignored.
            var filePath = Path.Combine(UserDataParameters.UserDataFolder, args.Length > 0 ? args[0] : DefaultFileName);
            ConsoleVariables.Save(filePath);
            yield return $"Console variables saved to {filePath}";
        }
    }
}
