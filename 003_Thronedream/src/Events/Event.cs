/*
 * Holds the read-only data for an event: whether it is pivotal, its text, an image ID and the list
 * of outcomes it can resolve into. EventEffectConcept pairs a concept string with an optional code
 * string.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Events
{
    /// <summary>
    /// Data class that contains the data needed to display and fire an event.
    /// </summary>
    public class Event
    {
        public bool IsPivotal { get; }
        public string Text { get; }
        public string ImageID { get; }
        public ImmutableArray<EventOutcome> Outcomes { get; }

        public Event(bool isPivotal, string text, string imageID, ImmutableArray<EventOutcome> outcomes)
        {
            IsPivotal = isPivotal;
            Text = text;
            ImageID = imageID;
            Outcomes = outcomes;
        }
    }

    public struct EventEffectConcept
    {
        public readonly string Concept;
        public readonly string Code;

        /// <summary>
        /// The code argument defaults to null, so a concept can be built from its concept string
        /// alone.
        /// </summary>
        public EventEffectConcept(string concept, string code = null)
        {
            Concept = concept;
            Code = code;
        }
    }
}
