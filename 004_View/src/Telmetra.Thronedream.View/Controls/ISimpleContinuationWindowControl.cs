using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Controls
{
    /// <summary>
    /// The window offering the outcome cards of an event, each with its related story elements.
    /// </summary>
    public interface ISimpleContinuationWindowControl
    {
        event Action Minimized;
        event Action<int> CardClickedByIndex;
        event Action<int> CardMouseEnterByIndex;
        event Action<int> CardMouseExitByIndex;

        void Show();
        void Hide();

        void Update(IReadOnlyList<CardView> cards, IReadOnlyList<IReadOnlyList<VisibleStoryElementView>> relatedStoryElements, string title, bool showStoryElements);

        void UpdateCardHighlight(int idx, Color color);

        Task AnimateCardPicked(int idx);
    }
}
