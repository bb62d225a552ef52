/*
 * Mouse events of one visual element, each passing on UI Toolkit's own event object: enter, leave,
 * down, up and move.
 */
using System;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Mouse
{
    public interface IVisualElementMouseHandler
    {
        event Action<MouseEnterEvent> OnMouseEnter;

        event Action<MouseLeaveEvent> OnMouseLeave;

        event Action<MouseDownEvent> OnMouseDown;

        event Action<MouseUpEvent> OnMouseUp;

        event Action<MouseMoveEvent> OnMouseMove;
    }
}
