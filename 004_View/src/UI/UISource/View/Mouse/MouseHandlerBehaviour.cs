/*
 * A Unity component that exposes mouse enter, exit and button-down as C# events, which other code
 * fires through the matching Raise methods.
 */
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Telmetra.Thronedream.View.Mouse
{
    internal class MouseHandlerBehaviour : MonoBehaviour, IGameObjectMouseHandler
    {
        // Event declarations
        public event Action? OnMouseEnter;
        public event Action? OnMouseExit;
        public event Action? OnMouseDown;

        // Methods to raise events
        public void RaiseMouseEnter() => OnMouseEnter?.Invoke();
        public void RaiseMouseExit() => OnMouseExit?.Invoke();
        public void RaiseMouseDown() => OnMouseDown?.Invoke();
    }
}
