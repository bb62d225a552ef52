/*
 * Request payload holding a GenerationConfig, a prompt string and a GameStateCore. All three are
 * readonly and set once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class GenerateIntroOperationRequest {

        public readonly GenerationConfig Config;
        public readonly string Prompt;
        public readonly GameStateCore State;

        public GenerateIntroOperationRequest(GenerationConfig config, string prompt, GameStateCore state) {
            Config = config;
            Prompt = prompt;
            State = state;
        }

    }
}
