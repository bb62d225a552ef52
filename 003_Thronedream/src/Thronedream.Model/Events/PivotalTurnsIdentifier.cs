using System;

namespace Telmetra.Thronedream.Model.Events
{
    internal class PivotalTurnsIdentifier
    {
        private readonly IGameParameters GameParameters;
        public PivotalTurnsIdentifier(IGameParameters gameParameters)
        {
            this.GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
        }

        /// <summary>
        /// True every NumTurnsBetweenPivotalMoments turns counted from TurnOfFirstPivotalMoment,
        /// including earlier turns: first turn 5 with interval 4 gives turns 1, 5 and 9. An
        /// interval of 0 throws.
        /// </summary>
        public bool IsPivotalEventTurn(int numTurn)
        {
            // Pivotal moments are immediately before the increases, because the event effects happen
            // at the end of the previous turn, and before the threat is increased.
            return ((numTurn - GameParameters.TurnOfFirstPivotalMoment) % GameParameters.NumTurnsBetweenPivotalMoments) == 0;
        }

        /// <summary>
        /// Turn 2 always qualifies.
        /// </summary>
        public bool IsPivotalThreatTurn(int numTurn)
        {
            // We can't show the threat dialog at the start, and we can't show it immediately before
            // an event dialog, so we need to show it a turn after a pivotal moment
            return numTurn == 2 || IsPivotalEventTurn(numTurn - 1);
        }
    }
}
