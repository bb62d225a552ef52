/*
 * Enter, exit and press notifications from one game object's mouse handler.
 */
using System;

namespace Telmetra.Thronedream.View.Mouse
{
    public interface IGameObjectMouseHandler
    {
        event Action OnMouseEnter;

        event Action OnMouseExit;

        event Action OnMouseDown;
    }
}
