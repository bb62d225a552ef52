/*
 * Reports a damage change on a unit token, located by board position and card ID, with IsDamage
 * telling which way it went; the caller sets the pause.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class UnitModifyDamageViewStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;
        public readonly int TokenCardID;
        public readonly bool IsDamage;

        public UnitModifyDamageViewStateChange(bool pauseAfterShowingChange, BoardPos boardPosition, int tokenCardID, bool isDamage) : base(pauseAfterShowingChange)
        {
            BoardPosition = boardPosition;
            TokenCardID = tokenCardID;
            IsDamage = isDamage;
        }
    }
}
