using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.View.Board
{
    /// <summary>
    /// Factory that builds a BoardCellController for a given position within a board.
    /// </summary>
    internal interface IBoardCellFactory
    {
        /// <summary>
        /// Constructs a new BoardCell.
        /// </summary>
        /// <param name="boardPosition">The position of the cell.</param>
        /// <returns>The BoardCell built according to the passed parameters.</returns>
        BoardCellController CreateBoardCell(BoardPos boardPosition);
    }
}
