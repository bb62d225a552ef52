/*
 * Reports damage or repair of the location at a board position, with IsDamage telling which one;
 * the caller decides whether to pause afterward.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class LocationModifyDamageViewStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;
        public readonly bool IsDamage;

        public LocationModifyDamageViewStateChange(bool pauseAfterShowingChange, BoardPos boardPosition, bool isDamage) : base(pauseAfterShowingChange)
        {
            BoardPosition = boardPosition;
            IsDamage = isDamage;
        }
    }
}
