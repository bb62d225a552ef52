/*
 * A view change for a token played onto a board position. It keeps the post-play cell view and
 * passes to the base every token in that view whose CardID matches the played card.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenPlayedStateChange : ViewStateChange
    {
		public readonly int CardID;

		public readonly BoardPos TargetPos;

		public readonly CellView PostPlayTargetView;

		public TokenPlayedStateChange(
			int cardID,
			BoardPos targetPos,
			CellView postPlayTargetView,
			bool pauseAfterShowingChange) :
			base(postPlayTargetView.Tokens.FindAll(token => token.CardID == cardID), pauseAfterShowingChange)
		{
			CardID = cardID;
			TargetPos = targetPos;
			PostPlayTargetView = postPlayTargetView;
		}
    }
}
