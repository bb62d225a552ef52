using Telmetra.Thronedream.Core;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>A service that synthesizes cards of various types deterministicly from a random seed.</summary>
internal interface ICardSynthesisService
{
    /// <summary>Generates an initial, non-random starting character.</summary>
    (Card initialCard, ImmutableRandom random) SynthesizeInitialCardInPlay(ImmutableRandom random);
    
    /// <summary>Generates a threat card (player or threat controlled).</summary>
    (Card card, ImmutableRandom random, CardTypeSequence threatCardTypeSequence) SynthesizeThreatCard(GameState state, ImmutableRandom random, CardTypeSequence threatCardTypeSequence,  double minValue, double maxValue, int numTurn);
    
    /// <summary>Generates a planning card (player controlled).</summary>
    (Card card, ImmutableRandom random, CardTypeSequence planningCardTypeSequence) SynthesizePlanningCard(GameState state, ImmutableRandom random, CardTypeSequence planningCardTypeSequence, double minValue, double maxValue);
    
    /// <summary>Generates a card of a certain card type in specific position with value in a specified range.</summary>
    (Card card, ImmutableRandom random) SynthesizeCardOfType(GameState state, ImmutableRandom random, CardType cardType, CardSource source, double minValue, double maxValue);
}
