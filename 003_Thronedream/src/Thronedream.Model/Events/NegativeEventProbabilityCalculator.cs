/*
 * Gives the probability that the next event is negative, starting from a console-variable base
 * clamped to [0, 0.5]. With successive-negative prevention on, it returns 0 right after a negative
 * event. Otherwise it raises the base so the long-run share of negative events still matches that
 * base.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;

namespace Telmetra.Thronedream.Model.Events
{
    internal class NegativeEventProbabilityCalculator
    {
        [ConsoleVar("Events_NegativeEventProbability", 0.15f, "The probability that an event is a choice between two negative options, as opposed to a choice between two positive options. Clamped between 0 and 0.5.")]
        public class NegativeEventProbabilityConsoleVar : ConsoleVariableFloat { }

        [ConsoleVar("Events_PreventSuccessiveNegativeEvents", 1, "If 1, prevents two successive negative events. The probability of a negative event is adjusted automatically to compensate.")]
        public class PreventSuccessiveNegativeEventsConsoleVar : ConsoleVariableInt { }

        private readonly IConsoleVariable<float> NegativeEventProbability;
        private readonly IConsoleVariable<int> PreventSuccessiveNegativeEvents;

        public NegativeEventProbabilityCalculator(IConsoleVariables consoleVariables)
        {
            this.NegativeEventProbability = consoleVariables.GetFloat<NegativeEventProbabilityConsoleVar>();
            this.PreventSuccessiveNegativeEvents = consoleVariables.GetInt<PreventSuccessiveNegativeEventsConsoleVar>();
        }

        public double CalculateProbability(GameState state)
        {
            double probability;

            if (PreventSuccessiveNegativeEvents.Value == 1)  // True
            {
                if (state.WasLastEventNegative)
                {
                    probability = 0.0;
                }
                else
                {
                    var originalProbability = Math.Max(0.0, Math.Min(0.5, NegativeEventProbability.Value));
                    // If negatives can follow only positives, with chance q, their long-run share
                    // is q/(1+q), assuming each rolled sign stands; q = p/(1-p) makes that share
                    // p. For example, p = 0.15 gives q ≈ 0.176, and 0.176/1.176 ≈ 0.15; the 0.5
                    // clamp caps q at 1.
                    probability = originalProbability / (1 - originalProbability);
                }
            }
            else
            {
                probability = Math.Max(0.0, Math.Min(0.5, NegativeEventProbability.Value));
            }

            return probability;
        }
    }
}
