/*
 * Two values that separate player-owned cards from threat-owned cards.
 */
namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

public enum CardOwner
{
    Player,
    Threat
}
