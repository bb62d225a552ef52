using System;
using UnityEngine;

namespace Telmetra.Thronedream.View.Controls
{
    /// <summary>
    /// The window offering the cards to draft, addressed by their index in the draft.
    /// </summary>
    public interface IDraftWindowControl
    {
        event Action Minimized;
        event Action<int> CardClickedByIndex;
        event Action<int> CardMouseEnterByIndex;
        event Action<int> CardMouseExitByIndex;

        void Show();
        void Hide();

        void UpdateCardHighlight(int idx, Color color);
        void UpdateCardImageOverlayHighlight(int idx, Color color);
        void ClearCardImageOverlayHighlight(int idx);
        void UpdateDependecyBorderColor(int idx, Color color);
        void ResetDependencyBorderColor(int idx);
    }
}
