/*
 * Bundles the generation config, game state and event for an enrich-event operation; the
 * constructor sets each read-only field once.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichEventOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;
        public readonly EventCore Event;

        public EnrichEventOperationRequest(GenerationConfig config, GameStateCore state, EventCore @event) {
            Config = config;
            State = state;
            Event = @event;
        }

    }
}
