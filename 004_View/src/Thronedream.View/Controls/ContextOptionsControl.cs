/*
 * A pop-up list of text options shown near the mouse. ShowOptions reuses a growing pool of
 * buttons, hides spare ones, then positions the panel once its layout size is known. Clicking a
 * button hides the list and raises OnOptionClicked with that button's index. Moving the mouse out
 * of the panel hides it and raises OnOptionsClosed.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

class ContextOptionsControl : UIControl
{
    private readonly List<Button> OptionButtons = new();
    private readonly List<AdvancedLabel> OptionLabels = new();

    private readonly IScalingService ScalingService;
    private readonly IAudioHelper AudioHelper;
    private readonly VisualElement Panel;

    public event Action<int>? OnOptionClicked;
    public event Action? OnOptionsClosed;
    
    public ContextOptionsControl(IScalingService scalingService, IAudioHelper audioHelper)
        : base("ContextOptions", "context-options-control")
    {
        ScalingService = scalingService;
        AudioHelper = audioHelper;
        Panel = Root.Q<VisualElement>("panel");
        
        Panel.RegisterCallback<MouseLeaveEvent>(_ =>
        {
            Hide();
            OnOptionsClosed?.Invoke();
        });
        
        Hide();
    }

    public void ShowOptions(IReadOnlyList<string> options)
    {
        // Kept invisible until the geometry callback has sized and placed the panel, so it does
        // not appear at its old position first.
        Panel.style.opacity = 0;
        
        for (var i = 0; i < options.Count; i++)
        {
            if (i >= OptionButtons.Count)
            {
                // Copy of i for the closure. The for variable is shared across iterations, so
                // capturing it directly would give every button the final count.
                var idx = i;
                OptionButtons.Add(new(() =>
                {
                    Hide();
                    OnOptionClicked?.Invoke(idx);
                }));
                
                var label = new AdvancedLabel
                {
                    style =
                    {
                        whiteSpace = WhiteSpace.Normal,
                        marginTop = 0,
                        marginBottom = 0,
                        marginLeft = 0,
                        marginRight = 0,
                        paddingTop = 0,
                        paddingBottom = 0,
                        paddingLeft = 0,
                        paddingRight = 0,
                    }
                };
                
                OptionButtons[i].Add(label);
                OptionLabels.Add(label);
                Panel.Add(OptionButtons[i]);
                
                AudioHelper.AddClickSound(OptionButtons[i]);
            }
            else
            {
                OptionButtons[i].style.display = DisplayStyle.Flex;
            }
            
            OptionLabels[i].text = options[i];
        }
        
        for (var i = options.Count; i < OptionButtons.Count; i++)
        {
            OptionButtons[i].style.display = DisplayStyle.None;
        }
        
        // Positioning waits for layout so Panel.layout holds the real width and height for these
        // options.
        Panel.RegisterCallbackOnce<GeometryChangedEvent>(evt =>
        {
            var position = ScalingService.LogicalMousePosition;
            var screenSize = ScalingService.LogicalScreen;

            Panel.style.opacity = 1;
            
            // Try and put it near the mouse pointer, but if it's going to come off the right side of the screen
            // then push it a tiny bit to the left... 
            if (position.x - 8f + Panel.layout.width > screenSize.x)
            {
                Panel.style.left = position.x + 8f - Panel.layout.width;
            }
            else
            {
                Panel.style.left = position.x - 8f;
            }

            // Always try and vertically-center it around the mouse pointer
            Panel.style.top = screenSize.y - position.y - Panel.layout.height / 2f;
        });
        
        Show();
    }
}
