/*
 * Request payload holding a GenerationConfig, a GameStateCore, one CardCore and an IsPivotal flag.
 * All four are readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichThreatCardOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;
        public readonly CardCore Card;
        public readonly bool IsPivotal;

        public EnrichThreatCardOperationRequest(GenerationConfig config, GameStateCore state, CardCore card, bool isPivotal) {
            Config = config;
            State = state;
            Card = card;
            IsPivotal = isPivotal;
        }

    }
}
