/*
 * A console command whose execution streams output text asynchronously from the given arguments.
 */
using System.Collections.Generic;

namespace Telmetra.Thronedream.Main.Console
{
    internal interface IConsoleCommand
    {
        string Command { get; }
        string Description { get; }
        bool ShowInConsole { get; }

        IAsyncEnumerable<string> Execute(string[] args);
    }
}
