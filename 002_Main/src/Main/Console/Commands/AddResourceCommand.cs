/*
 * Console command, named Add followed by the resource, that adds the resource it was built with to
 * the running game; one instance serves one resource. It stops with a message when there is no
 * game. Otherwise it applies the addition through the controller as a command mutation, waits for
 * it and reports the amount.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model.Resources;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class AddResourceCommand : ConsoleCommand
    {
        private const int DefaultAmount = 10;

        private readonly IControllerService ControllerService;
        private readonly IResourceService ResourceService;
        private readonly Resource Resource;

        public AddResourceCommand(IServiceProvider serviceProvider, Resource resource) : base($"Add{resource}", true, $"Adds {resource} to the player's resources: Add{resource} [amount].")
        {
            ControllerService = serviceProvider.GetRequiredService<IControllerService>();
            ResourceService = serviceProvider.GetRequiredService<IResourceService>();
            Resource = resource;
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            if (ControllerService.GameState == null)
            {
                yield return "No game in progress.";
                yield break;
            }

            // A missing argument gives 10, a non-numeric one makes int.Parse throw
            // FormatException, and a negative number is passed on as it is.
            int amount = args.Length > 0 ? int.Parse(args[0]) : DefaultAmount;
            await ControllerService.ApplyCommandMutation(g => ResourceService.AddResource(g, new ResourceAmount(Resource, amount)), true);
            yield return $"Added {amount} {Resource}.";
        }
    }
}
