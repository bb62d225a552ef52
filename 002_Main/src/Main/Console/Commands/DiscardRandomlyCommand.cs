/*
 * Console command that discards a random card through the debug service, ignoring any arguments.
 * Without a game it reports that and stops. Otherwise it passes the DiscardRandomly method group
 * directly to the controller as the mutation, awaits it, and then confirms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class DiscardRandomlyCommand : ConsoleCommand
    {
        private readonly IControllerService ControllerService;
        private readonly IDebugService DebugService;

        public DiscardRandomlyCommand(IServiceProvider serviceProvider) : base(null, true, "Discards a random card from the player's hand.")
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

            await ControllerService.ApplyCommandMutation(DebugService.DiscardRandomly, true);
            yield return "Discarded a random card.";
        }
    }
}
