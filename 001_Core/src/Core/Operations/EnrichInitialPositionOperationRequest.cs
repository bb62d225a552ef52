/*
 * Request payload bundling a GenerationConfig, a GameStateCore, one CardCore and the first act
 * transition text. All four are readonly fields assigned once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichInitialPositionOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;
        public readonly CardCore Card;
        public readonly string FirstActTransitionText;

        public EnrichInitialPositionOperationRequest(GenerationConfig config, GameStateCore state, CardCore card, string firstActTransitionText) {
            Config = config;
            State = state;
            Card = card;
            FirstActTransitionText = firstActTransitionText;
        }

    }
}
