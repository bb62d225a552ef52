/*
 * Base for console commands: holds the name, visibility flag and description, and leaves Execute
 * to subclasses.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Main.Console
{
	internal abstract class ConsoleCommand : IConsoleCommand
	{
		public bool ShowInConsole { get; private set; }

		public string Command { get; private set; }

		public string Description { get; private set; }

		public ConsoleCommand(string command = null, bool showInConsole = false, string description = null)
		{
			this.ShowInConsole = showInConsole;
			// With no name given, every "Command" in the type name is removed, so
			// ShowCommandsCommand would become Shows.
			this.Command = command ?? GetType().Name.Replace("Command", "");
			this.Description = description;
		}

		public abstract IAsyncEnumerable<string> Execute(string[] args);
	}
}
