/*
 * Reports a location played onto the board, with its card ID, target position and the target cell
 * as it looks after play. The pre and post card view pairs go to the base cell list, so the other
 * lists stay empty and pause is off.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class LocationPlayedStateChange : ViewStateChange
    {
        public readonly int CardID;
        public readonly BoardPos TargetPos;
        public readonly CellView PostPlayTargetView;

        public LocationPlayedStateChange(
            IReadOnlyList<(CardView pre, CardView post)> addedOrUpdatedCells,
            int cardID,
            BoardPos targetPos,
            CellView postPlayTargetView) :
            base(addedOrUpdatedCells)
        {
            CardID = cardID;
            TargetPos = targetPos;
            PostPlayTargetView = postPlayTargetView;
        }
    }
}
