using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenPlayedStateChange : ViewStateChange
    {
		public readonly int CardID;

		public readonly BoardPos TargetPos;

		public readonly CellView PostPlayTargetView;
    }
}
