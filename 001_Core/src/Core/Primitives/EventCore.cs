/*
 * Models an event with two alternative outcomes and a pivotal flag; each outcome names a related
 * character by string and carries its own immutable list of effects.
 */
using Newtonsoft.Json;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core {
    public class EventCore {

        public readonly bool IsPivotal;

        /// <summary>
        /// Both outcomes are stored as given; nothing here requires them to be non-null.
        /// </summary>
        public readonly EventOutcomeCore FirstOutcome;
        public readonly EventOutcomeCore SecondOutcome;

        public EventCore(bool isPivotal, EventOutcomeCore firstOutCome, EventOutcomeCore secondOutcome) {
            IsPivotal = isPivotal;
            FirstOutcome = firstOutCome;
            SecondOutcome = secondOutcome;
        }
    }

    public class EventOutcomeCore {
        
        public readonly string RelatedCharacter;
        public readonly ImmutableArray<IEffectCore> Effects;

        public EventOutcomeCore(string relatedCharacter, ImmutableArray<IEffectCore> effects) {
            RelatedCharacter = relatedCharacter;
            Effects = effects;
        }

    }
}
