using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Mouse
{
    /// <summary>
    /// Attaches mouse handlers to visual elements and to game objects on the board.
    /// </summary>
    public interface IMouseHandlerService
    {
        /// <summary>
        /// Raised with the button index (0 left, 1 right, 2 middle) on the frame a mouse button is pressed.
        /// </summary>
        event Action<int> OnMouseButtonDown;

        IGameObjectMouseHandler AddMouseHandler(GameObject gameObject);

        IVisualElementMouseHandler AddMouseHandler(VisualElement visualElement);
    }
}
