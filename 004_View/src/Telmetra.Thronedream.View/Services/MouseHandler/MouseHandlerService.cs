/*
 * Drives hover and click for scene objects that carry a MouseHandlerBehaviour, and hands out mouse
 * handlers for game objects and visual elements. Each frame it broadcasts raw presses of buttons 0
 * to 2. Unless an animation is running or the pointer is over the UI document, it then raycasts
 * from the main camera and moves the single hovered behaviour, raising exit and enter as the hover
 * changes. Initialize must run before the first Update, which reads the animation and UI mouse
 * services.
 */
using System;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Telmetra.Thronedream.Utility.Logger;

namespace Telmetra.Thronedream.View.Mouse;

internal class MouseHandlerService : MonoBehaviour, IMouseHandlerService
{
    private static readonly Logger Logger = Logger<MouseHandlerService>.Instance;

    public event Action<int>? OnMouseButtonDown;

    private UIDocument UIDocument = null!;
    private IAnimationService AnimationService = null!;
    private UIMouseService UIMouseService = null!;

    /// <summary>
    /// The one behaviour that last received an enter without a matching exit.
    /// </summary>
    private MouseHandlerBehaviour? CurrentlyHovered;

    public void Initialize(UIDocument uiDocument, IAnimationService animationService, UIMouseService uiMouseService)
    {
        UIDocument = uiDocument;
        AnimationService = animationService;
        UIMouseService = uiMouseService;

        AnimationService.OnAnimating += () =>
        {
            // An animation start ends hover at once. An inactive hovered object gets no exit here
            // and is dropped later by Update.
            if (CurrentlyHovered != null && CurrentlyHovered.gameObject.activeInHierarchy)
            {
                CurrentlyHovered.RaiseMouseExit();
                CurrentlyHovered = null;
            }
        };
    }

    public IGameObjectMouseHandler AddMouseHandler(GameObject gameObject)
    {
        return gameObject.AddComponent<MouseHandlerBehaviour>();
    }

    public IVisualElementMouseHandler AddMouseHandler(VisualElement visualElement)
    {
        var manipulator = new MouseHandlerManipulator(AnimationService);
        visualElement.AddManipulator(manipulator);
        return manipulator;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Raw button presses are broadcast before the animation and UI checks, so they fire
            // even while animating or over the UI.
            OnMouseButtonDown?.Invoke(0);
        }

        if (Input.GetMouseButtonDown(1))
        {
            OnMouseButtonDown?.Invoke(1);
        }

        if (Input.GetMouseButtonDown(2))
        {
            OnMouseButtonDown?.Invoke(2);
        }

        if (AnimationService.IsAnimating)
        {
            return;
        }

        // An object deactivated while hovered is dropped without an exit call.
        if (CurrentlyHovered != null && !CurrentlyHovered.gameObject.activeInHierarchy)
        {
            CurrentlyHovered = null;
        }

        if (UIMouseService.IsPointerOverUI(UIDocument))
        {
            // Do not detect hover behaviours if the mouse is over a UIDocument
            
            if (CurrentlyHovered != null)
            {
                CurrentlyHovered.RaiseMouseExit();
                CurrentlyHovered = null;
            }
        }
        else
        {
            var hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
            // RaycastAll returns hits in no set order, so they are sorted nearest first. Only the
            // nearest hit counts, and if its collider has no behaviour, hover ends even when a
            // farther object has one.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            if (hits.Length > 0)
            {
                if (hits[0].collider.TryGetComponent(out MouseHandlerBehaviour hoveredBehaviour))
                {
                    if (CurrentlyHovered != null)
                    {
                        if (CurrentlyHovered != hoveredBehaviour)
                        {
                            CurrentlyHovered.RaiseMouseExit();
                            CurrentlyHovered = hoveredBehaviour;
                            CurrentlyHovered.RaiseMouseEnter();
                        }
                    }
                    else
                    {
                        CurrentlyHovered = hoveredBehaviour;
                        CurrentlyHovered.RaiseMouseEnter();
                    }
                }
                else
                {
                    if (CurrentlyHovered != null)
                    {
                        CurrentlyHovered.RaiseMouseExit();
                        CurrentlyHovered = null;
                    }
                }
            }
            else if (CurrentlyHovered != null)
            {
                CurrentlyHovered.RaiseMouseExit();
                CurrentlyHovered = null;
            }

            // Only the left button raises a down, and only on an object already hovered this
            // frame.
            if (Input.GetMouseButtonDown(0) && CurrentlyHovered != null)
            {
                CurrentlyHovered.RaiseMouseDown();
            }
        }
    }
}
