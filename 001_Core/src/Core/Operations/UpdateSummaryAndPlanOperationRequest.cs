/*
 * Request payload bundling a GenerationConfig with a GameStateCore, both readonly and fixed at
 * construction.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class UpdateSummaryAndPlanOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;

        public UpdateSummaryAndPlanOperationRequest(GenerationConfig config, GameStateCore state) {
            Config = config;
            State = state;
        }

    }
}
