/*
 * Marks a global condition, identified only by card ID, as exerted; pause stays off.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class GlobalConditionBecomesExertedStateChange : ViewStateChange
    {
        public readonly int CardID;

        public GlobalConditionBecomesExertedStateChange(int cardID)
        {
            CardID = cardID;
        }
    }
}
