using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.ViewModel;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    /// <summary>
    /// Console command that generates planning cards for the running game and opens a window that
    /// shows them. It reads the game state once, so the same state feeds both the card generation
    /// and the mapping of each card to its view. Output is streamed: one progress line before the
    /// awaited generation and one done line after the window opens.
    /// </summary>
    internal class GenerateDemoCardsCommand : ConsoleCommand
    {
        private const int DefaultCount = 8;

        private readonly IControllerService ControllerService;
        private readonly IDebugService DebugService;
        private readonly IViewMappingService ViewMappingService;
        private readonly IViewService ViewService;

        public GenerateDemoCardsCommand(IServiceProvider serviceProvider) : base(null, true, "Generates planning cards for the current game and shows them: GenerateDemoCards [count].")
        {
            ControllerService = serviceProvider.GetRequiredService<IControllerService>();
            DebugService = serviceProvider.GetRequiredService<IDebugService>();
            ViewMappingService = serviceProvider.GetRequiredService<IViewMappingService>();
            ViewService = serviceProvider.GetRequiredService<IViewService>();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            var gameState = ControllerService.GameState;
            if (gameState == null)
            {
                yield return "No game in progress.";
                yield break;
            }

            // Defaults to 8 cards. A non-numeric argument makes int.Parse throw before the
            // progress line is written.
            int count = args.Length > 0 ? int.Parse(args[0]) : DefaultCount;
            yield return $"Generating {count} cards...";
            var cards = await DebugService.GeneratePlanningCardsAsync(gameState, count);
            // Views keep the order in which the service returned the cards, and ToList builds them
            // all before the window receives them.
            ViewService.ShowDemoCardsWindow(cards.Select(c => ViewMappingService.GetCardView(c, gameState)).ToList());
            yield return "\nDone.";
        }
    }
}
