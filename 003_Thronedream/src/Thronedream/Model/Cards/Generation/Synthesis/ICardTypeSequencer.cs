using Telmetra.Thronedream.Core;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>Service for generating the sequence of cards in a turn.</summary>
internal interface ICardTypeSequencer
{
    /// <summary>Returns the next card type in the sequence.</summary>
    (CardType, CardTypeSequence, ImmutableRandom) GetNextCardType(CardTypeSequence cardTypeSequence, ImmutableRandom random);
}
