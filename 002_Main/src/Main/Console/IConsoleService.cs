/*
 * Console service exposing its commands, an Update hook and line output.
 */
using System.Collections.Generic;

namespace Telmetra.Thronedream.Main.Console
{
    internal interface IConsoleService
    {
        IReadOnlyList<IConsoleCommand> Commands { get; }

        void Update();
        void WriteLine(string text);
    }
}
