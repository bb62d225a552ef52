/*
 * Request payload bundling a GenerationConfig with a GameStateCore, both fixed at construction.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class GenerateActDetailsOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;

        public GenerateActDetailsOperationRequest(GenerationConfig config, GameStateCore state) {
            Config = config;
            State = state;
        }

    }
}
