/*
 * Supplies BoardTokenController instances to the board.
 */
namespace Telmetra.Thronedream.View.Board
{
    internal interface IBoardTokenFactory
    {
        BoardTokenController CreateToken();
    }
}
