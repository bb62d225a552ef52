/*
 * Console command that adds strength to the friendly units of the running game, by 1 unless an
 * amount is given. Without a game it reports that and stops. Otherwise it hands the change to the
 * debug service inside a controller command mutation and reports the amount once that awaited call
 * finishes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class AddStrengthToAllFriendlyCommand : ConsoleCommand
    {
        private const int DefaultAmount = 1;

        private readonly IControllerService ControllerService;
        private readonly IDebugService DebugService;

        public AddStrengthToAllFriendlyCommand(IServiceProvider serviceProvider) : base(null, true, "Adds strength to every friendly unit in play: AddStrengthToAllFriendly [amount].")
        {
            ControllerService = serviceProvider.GetRequiredService<IControllerService>();
            DebugService = serviceProvider.GetRequiredService<IDebugService>();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            if (ControllerService.GameState == null)
            {
                yield return "No game in progress.";
                yield break;
            }

            // A non-numeric argument makes int.Parse throw FormatException; extra arguments are
            // ignored.
            int amount = args.Length > 0 ? int.Parse(args[0]) : DefaultAmount;
            await ControllerService.ApplyCommandMutation(g => DebugService.AddStrengthToAllFriendlyUnits(g, amount), true);
            yield return $"Added {amount} strength to all friendly units.";
        }
    }
}
