/*
 * Console command that shows the animation speed multiplier. Given an argument, it first stores
 * the value in PlayerPrefs and applies it to DOTween's global time scale. The reported value is
 * read back from PlayerPrefs and is 1 when nothing was ever stored.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class AnimationSpeedCommand : ConsoleCommand
    {
        private const string AnimationSpeedKey = "AnimationSpeed";

        public AnimationSpeedCommand() : base(null, true, "Shows or sets the animation speed multiplier: AnimationSpeed [multiplier]. 1 = normal speed.")
        {
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            if (args.Length > 0)
            {
                // Parsed with the invariant culture, so a dot is the decimal separator in every
                // locale.
                float speed = float.Parse(args[0], CultureInfo.InvariantCulture);
                PlayerPrefs.SetFloat(AnimationSpeedKey, speed);
                DOTween.timeScale = speed;
            }

            yield return $"Animation speed = {PlayerPrefs.GetFloat(AnimationSpeedKey, 1f).ToString(CultureInfo.InvariantCulture)}";
        }
    }
}
