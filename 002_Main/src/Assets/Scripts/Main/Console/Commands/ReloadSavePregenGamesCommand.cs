/*
 * Console command "ReloadSavePregenGames" that resolves the pregenerated game store once and
 * returns the store's reload-and-resave sequence directly as its output.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class ReloadSavePregenGamesCommand : ConsoleCommand
    {
        private readonly IPregeneratedGameStore PregeneratedGameStore;

        public ReloadSavePregenGamesCommand(IServiceProvider serviceProvider) : base("ReloadSavePregenGames", false, null)
        {
            // GetRequiredService throws if no store is registered, so construction fails without
            // one.
            this.PregeneratedGameStore = serviceProvider.GetRequiredService<IPregeneratedGameStore>();
        }

        public override IAsyncEnumerable<string> Execute(string[] args)
        {
            return this.PregeneratedGameStore.LoadAndResavePregeneratedGames();
        }
    }
}
