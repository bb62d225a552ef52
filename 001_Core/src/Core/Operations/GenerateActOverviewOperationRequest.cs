/*
 * Request payload bundling a GenerationConfig with a GameStateCore, both readonly and set once.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class GenerateActOverviewOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;

        public GenerateActOverviewOperationRequest(GenerationConfig config, GameStateCore state) {
            Config = config;
            State = state;
        }

    }
}
