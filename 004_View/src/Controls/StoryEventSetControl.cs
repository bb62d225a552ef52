/*
 * Keeps a row of story element controls in step with a list of element views. It reuses a growing
 * pool of child controls and hides the ones left over. Update skips all work when given the same
 * list instance as last time, so callers must pass a new list for changes to appear. Mouse enter
 * and exit events from every child are re-raised by the set.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class StoryElementSetControl : UIControl
    {
        public event Action<VisibleStoryElementView> MouseEntered;
        public event Action<VisibleStoryElementView> MouseExited;

        private readonly IImageCache ImageCache;
        private readonly IMouseHandlerService MouseHandlerService;
        private readonly TextTooltipControl TextTooltipControl;
        private readonly CardTooltipControl CardTooltipControl;

        private readonly List<StoryElementControl> Controls = new List<StoryElementControl>();
        /// <summary>
        /// Compared by reference, not by contents. It is null at first, so the first non-null list
        /// always triggers a rebuild.
        /// </summary>
        private IReadOnlyList<VisibleStoryElementView> PrevStoryElements;

        public StoryElementSetControl(IImageCache imageCache, IMouseHandlerService mouseHandlerService, TextTooltipControl textTooltipControl, CardTooltipControl cardTooltipControl) : base("StoryElementSet", "story-element-set-control")
        {
            ImageCache = imageCache;
            MouseHandlerService = mouseHandlerService;
            TextTooltipControl = textTooltipControl;
            CardTooltipControl = cardTooltipControl;
        }

        public void Update(IReadOnlyList<VisibleStoryElementView> storyElements)
        {
            if (PrevStoryElements != storyElements)
            {
                for (int i = 0; i < storyElements.Count; ++i)
                {
                    // A new control is appended to Root without a Show call. A reused control is
                    // shown explicitly because the trailing loop may have hidden it.
                    if (Controls.Count <= i)
                    {
                        StoryElementControl control = new StoryElementControl(ImageCache, MouseHandlerService, TextTooltipControl, CardTooltipControl);
                        // Child events are forwarded unchanged, so subscribers receive the view
                        // that the child holds.
                        control.MouseEntered += (vev) => MouseEntered?.Invoke(vev);
                        control.MouseExited += (vev) => MouseExited?.Invoke(vev);
                        Controls.Add(control);
                        Root.Add(control.Root);
                    }
                    else
                    {
                        Controls[i].Show();
                    }

                    Controls[i].Update(storyElements[i]);

                    // Only the last element refuses to shrink, so it keeps its full size while
                    // earlier ones give up space. With 3 elements, indices 0 and 1 shrink and
                    // index 2 does not.
                    if (i == storyElements.Count - 1)
                    {
                        Controls[i].Root.style.flexShrink = 0;
                    }
                    else
                    {
                        Controls[i].Root.style.flexShrink = 1;
                    }
                }

                // Extra pooled controls from a longer earlier list are hidden, not destroyed.
                for (int i = storyElements.Count; i < Controls.Count; ++i)
                {
                    Controls[i].Hide();
                }

                // This is stored only after a rebuild, so the check above compares against the
                // last list actually applied.
                PrevStoryElements = storyElements;
            }
        }
    }
}
