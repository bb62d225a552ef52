/*
 * Request payload bundling a GenerationConfig, a GameStateCore and an array of CardCore values.
 * All three are readonly and set once by the constructor.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichPlanningCardsOperationRequest {

        public readonly GenerationConfig Config;
        public readonly GameStateCore State;
        public readonly ImmutableArray<CardCore> Cards;

        public EnrichPlanningCardsOperationRequest(GenerationConfig config, GameStateCore state, ImmutableArray<CardCore> cards) {
            Config = config;
            State = state;
            Cards = cards;
        }

    }
}
