/*
 * Runs the in-game developer console. The constructor subscribes to the console control's input
 * event and registers a fixed set of commands by name. Update reads Unity key state, so it must be
 * called every frame to toggle the window and to step through the command history. Entered text
 * goes to HandleInputAsync, which echoes it, looks up the first word in the name map and streams
 * each line the command yields into the control. Only one command runs at a time, and input that
 * arrives meanwhile is dropped and not recorded.
 */
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleStats;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Console
{
	internal class ConsoleService : IConsoleService
	{
		private static readonly Logger Logger = Logger<ConsoleService>.Instance;
		private readonly IConfiguration Configuration;
		private readonly ConsoleControl ConsoleControl;

		private bool IsHandlingCommand;
		public IReadOnlyList<IConsoleCommand> Commands { get; private set; }
		/// <summary>
		/// Keyed by each command's Command name with the default case-sensitive comparer; Add
		/// throws on a duplicate name, so a clash makes construction fail.
		/// </summary>
		private readonly Dictionary<string, IConsoleCommand> Map = new Dictionary<string, IConsoleCommand>();
		private readonly List<string> CommandHistory = new List<string>();
		/// <summary>
		/// Index of the history entry shown in the input field; a value equal to Count means one
		/// past the newest entry, so the next Up shows the newest.
		/// </summary>
		private int CommandHistoryIndex = -1;
		public ConsoleService(
			IConfiguration configuration,
			ConsoleControl consoleControl,
			IServiceProvider serviceProvider,
			IConsoleVariables consoleVariables,
			IEnumerable<IConsoleStat> consoleStats)
		{
			this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			this.ConsoleControl = consoleControl;
			this.ConsoleControl.OnInputEntered += OnInputEntered;

			AddCommand(new Console.Commands.ShowCommandsCommand(this));
			AddCommand(new Variables.ResetAllVariablesCommand(consoleVariables));
			AddCommand(new Variables.SetConsoleVariableCommand(consoleVariables));
			AddCommand(new Variables.ShowConsoleVariablesCommand(consoleVariables));
			AddCommand(new Variables.SaveVariablesCommand(consoleVariables, serviceProvider));
			AddCommand(new Variables.LoadVariablesCommand(consoleVariables, serviceProvider));
			AddCommand(new Variables.ShowStatsCommand(consoleStats));

			AddCommand(new Console.Commands.PrepareIconsCommand(serviceProvider));
			AddCommand(new Console.Commands.PrepareConceptsCommand(serviceProvider));
			AddCommand(new Console.Commands.ReloadSavePregenGamesCommand(serviceProvider));
			AddCommand(new Console.Commands.AddResourceCommand(serviceProvider, Core.Resource.Gold));
			AddCommand(new Console.Commands.AddResourceCommand(serviceProvider, Core.Resource.Supplies));
			AddCommand(new Console.Commands.AddResourceCommand(serviceProvider, Core.Resource.Influence));
			AddCommand(new Console.Commands.AddStrengthToAllFriendlyCommand(serviceProvider));
			AddCommand(new Console.Commands.DiscardRandomlyCommand(serviceProvider));
			AddCommand(new Console.Commands.GenerateDemoCardsCommand(serviceProvider));
			AddCommand(new Console.Commands.AnimationSpeedCommand());

			// Snapshot taken after all registrations, so Commands reflects only what the
			// constructor added.
			this.Commands = Map.Values.ToImmutableArray();
		}

		void OnInputEntered(string input)
		{
			// The returned task is not awaited; HandleInputAsync catches command exceptions
			// itself.
			HandleInputAsync(input);
		}

		private async Task HandleInputAsync(string input)
		{
			if (!this.IsHandlingCommand && !string.IsNullOrEmpty(input))
			{
				this.IsHandlingCommand = true;
				this.CommandHistory.Add(input);
				this.CommandHistoryIndex = this.CommandHistory.Count;

				this.ConsoleControl.SetInputFieldValue("");
				this.ConsoleControl.AppendText("\n> " + input + "\n");
				// Whitespace-only input is still echoed and stored in history but runs nothing.
				if (!string.IsNullOrWhiteSpace(input))
				{
					// Splits on single spaces, so "set x 1" gives the name "set" and args
					// ["x","1"]; doubled spaces produce empty arguments.
					string[] parts = input.Split(' ');
					if (!this.Map.TryGetValue(parts[0], out IConsoleCommand command))
					{
						this.ConsoleControl.AppendText("Command not recognized\n");
					}
					else
					{
						try
						{
							// Lines are appended exactly as yielded with no separator, so each
							// command supplies its own line breaks.
							await foreach (var line in command.Execute(parts[1..]))
							{
								this.ConsoleControl.AppendText(line);
							}
							this.ConsoleControl.AppendText("\n");
						}
						catch (Exception ex)
						{
							Logger.Error($"Error executing console command {command.Command}", ex);
							this.ConsoleControl.AppendText("\nError: " + ex.Message + "\n");
						}
					}
				}
				// Reached after both success and a caught exception, so a failing command does not
				// leave the console locked.
				this.IsHandlingCommand = false;
			}
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.BackQuote))
			{
				if (this.ConsoleControl.IsVisible)
				{
					this.ConsoleControl.Hide();
				}
				else if (this.Configuration.GetValueOrDefault<bool>("AppSettings:DeveloperMode"))
				{
					this.ConsoleControl.Show();

					this.CommandHistoryIndex = this.CommandHistory.Count;
				}
			}

			if (this.ConsoleControl.IsVisible)
			{
				if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					if (this.CommandHistory.Count > 0)
					{
						// With history ["a","b"] and index 2, Up shows "b" (1), Up again shows "a"
						// (0), and further Up stays at 0.
						this.CommandHistoryIndex = Mathf.Max(0, this.CommandHistoryIndex - 1);
						this.ConsoleControl.SetInputFieldValue(this.CommandHistory[this.CommandHistoryIndex]);
					}
				}
				else if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					// Continuing from 0, Down shows "b" (1); Down again clears the field but
					// leaves the index at 1, so the next Up shows "a".
					if (this.CommandHistoryIndex < (this.CommandHistory.Count - 1))
					{
						this.CommandHistoryIndex++;
						this.ConsoleControl.SetInputFieldValue(this.CommandHistory[this.CommandHistoryIndex]);
					}
					else
					{
						this.ConsoleControl.SetInputFieldValue("");
					}
				}
			}
		}

		public void WriteLine(string text)
		{
			this.ConsoleControl.AppendText("\n" + text);
		}

		private void AddCommand(IConsoleCommand command)
		{
			this.Map.Add(command.Command, command);
		}
	}
}
