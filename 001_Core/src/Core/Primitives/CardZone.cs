/*
 * Six zones a card can be in, numbered 0 to 5. Every other member shares the value of one of these
 * six, so casting to int or comparing two names only sees the six values, and ToString on an alias
 * may print another name with the same value.
 */
namespace Telmetra.Thronedream.Core {
    // The other names are other names the callers use for these zones.
    public enum CardZone {
        Board = 0,
        BOARD = Board,
        Arena = Board,
        Battlefield = Board,
        InPlay = Board,
        In_Play = Board,
        CardsInPlay = Board,
        PlayArea = Board,
        PlayerLocations = Board,
        Domain = Board,
        Field = Board,
        Stack = Board,
        Player = Board,
        Character = Board,
        Play = Board,
        Void = Board,

        Hand = 1,
        HAND = Hand,
        Planning = Hand,
        BusyQueue = Hand,

        Deck = 2,
        DRAFT = Deck,
        Draft = Deck,
        Relic = Deck,

        Casting = 3,
        CurrNews = Casting,

        ActiveConditions = 4,
        ACTIVE_CONDITIONS = ActiveConditions,
        Condition = ActiveConditions,
        Continuous = ActiveConditions,
        ActiveLocationDeck = ActiveConditions,

        OutOfPlay = 5,
        Trash = OutOfPlay,
        NonExistent = OutOfPlay,
        OtherPlayerDiscard = OutOfPlay,
        Pile = OutOfPlay,
        /// <summary>
        /// None is not zero: default(CardZone) is Board, and None equals OutOfPlay and Trash.
        /// </summary>
        None = OutOfPlay,
        KnowledgeDeck = OutOfPlay
    }
}
