/*
 * Request payload bundling a GenerationConfig with a GameStateCore, both readonly and set once.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichEndGameEventOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;

        public EnrichEndGameEventOperationRequest(GenerationConfig config, GameStateCore state) {
            Config = config;
            State = state;
        }

    }
}
