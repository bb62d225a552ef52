/*
 * Request payload holding a GenerationConfig, a prompt string and a NarrativeLevel, all readonly.
 * It carries no game state, only the prompt and settings.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class GenerateInitialPositionOperationRequest {

        public readonly GenerationConfig Config;
        public readonly string Prompt;
        public readonly NarrativeLevel NarrativeLevel;

        public GenerateInitialPositionOperationRequest(GenerationConfig config, string prompt, NarrativeLevel narrativeLevel) {
            Config = config;
            Prompt = prompt;
            NarrativeLevel = narrativeLevel;
        }

    }
}
