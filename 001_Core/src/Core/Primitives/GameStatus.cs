/*
 * Four game states, each with one other name sharing its value; InProgress is zero and the
 * default.
 */
namespace Telmetra.Thronedream.Core {
    public enum GameStatus {
        InProgress = 0,
        Default = InProgress,

        Won = 1,
        Victory = Won,

        Lost = 2,
        GameOver = Lost,

        LostOutOfTurns = 3,
        PartialVictory = LostOutOfTurns
    }
}
