/*
 * A window offering two story branches. Each branch has optional artwork, character and
 * non-character element rows, and a choice button that combines choice text and effects. Update
 * refreshes content only when given a different EventView instance and resets the pending choice.
 * A null view hides the window. When the first branch has no resolution text, clicking a branch
 * confirms at once. Otherwise the first click appends that branch's resolution, and a second click
 * on the same button hides the window and raises StoryContinuationChosenByIndex with 0 or 1. A
 * console variable decides whether the other button is then disabled or just reset.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

public class StoryContinuationWindowControl : WindowControl
{
    /// <summary>
    /// The default is 1. Only exactly 1 disables the other button; any other value rewrites its
    /// text instead.
    /// </summary>
    [ConsoleVar("UI_DisableAlternateContinuation", 1, "If set to 1, making a choice in the story continuation window disables the other choice.")]
    public class DisableAlternateContinuationConsoleVar : ConsoleVariableInt
    {
    }

    public event Action<int> StoryContinuationChosenByIndex;
    public event Action<VisibleStoryElementView> StoryElementMouseEntered;
    public event Action<VisibleStoryElementView> StoryElementMouseExited;

    private readonly DisableAlternateContinuationConsoleVar DisableAlternateContinuation;

    private readonly IImageCache ImageCache;
    private readonly VisualElement FirstBranchArtwork;
    private readonly VisualElement SecondBranchArtwork;
    private readonly AdvancedButton FirstBranchButton;
    private readonly AdvancedButton SecondBranchButton;
    private readonly StoryElementSetControl FirstNonCharacters;
    private readonly StoryElementSetControl FirstCharacters;
    private readonly StoryElementSetControl SecondNonCharacters;
    private readonly StoryElementSetControl SecondCharacters;

    private EventView PrevEventView;
    /// <summary>
    /// -1 means no choice is pending. Otherwise it is 0 or 1, the branch whose resolution is
    /// currently shown.
    /// </summary>
    private int ChoiceMadeIndex;

    public StoryContinuationWindowControl(DisableAlternateContinuationConsoleVar disableAlternateContinuation, IAudioHelper audioHelper, IMouseHandlerService mouseHandlerService, IImageCache imageCache, UIMouseService uiMouseService, TextTooltipControl textTooltipControl, CardTooltipControl cardTooltipControl, [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
        : base(audioHelper, mouseHandlerService, uiMouseService, "StoryContinuationWindow", "story-continuation-window-control", "window-panel", "minimize-button", uiDocument)
    {
        DisableAlternateContinuation = disableAlternateContinuation;

        ImageCache = imageCache;
        FirstBranchArtwork = Root.Q<VisualElement>("first-branch-artwork");
        SecondBranchArtwork = Root.Q<VisualElement>("second-branch-artwork");
        FirstBranchButton = Root.Q<AdvancedButton>("first-branch-button");
        SecondBranchButton = Root.Q<AdvancedButton>("second-branch-button");

        audioHelper.AddClickSound(FirstBranchButton);
        audioHelper.AddClickSound(SecondBranchButton);

        FirstBranchButton.clicked += () => ChoiceMade(0);
        SecondBranchButton.clicked += () => ChoiceMade(1);

        FirstNonCharacters = new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl);
        FirstNonCharacters.MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
        FirstNonCharacters.MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
        Root.Q<VisualElement>("first-non-characters-container").Add(FirstNonCharacters.Root);
        
        FirstCharacters = new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl);
        FirstCharacters.MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
        FirstCharacters.MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
        // Character rows align to the end of their container, while non-character rows keep the
        // default alignment.
        FirstCharacters.Root.style.justifyContent = Justify.FlexEnd;
        Root.Q<VisualElement>("first-characters-container").Add(FirstCharacters.Root);

        SecondNonCharacters = new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl);
        SecondNonCharacters.MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
        SecondNonCharacters.MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
        Root.Q<VisualElement>("second-non-characters-container").Add(SecondNonCharacters.Root);
        
        SecondCharacters = new StoryElementSetControl(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl);
        SecondCharacters.MouseEntered += (vev) => StoryElementMouseEntered?.Invoke(vev);
        SecondCharacters.MouseExited += (vev) => StoryElementMouseExited?.Invoke(vev);
        SecondCharacters.Root.style.justifyContent = Justify.FlexEnd;
        Root.Q<VisualElement>("second-characters-container").Add(SecondCharacters.Root);

        Hide();
    }

    public void Update(EventView eventView)
    {
        if (eventView == null)
        {
            Hide();
            return;
        }

        // This is reset on every non-null call, including repeat calls with the same view. The
        // next click then counts as a first click again.
        ChoiceMadeIndex = -1;

        if (PrevEventView != eventView)
        {
            // A branch's element rows are updated only when that branch has artwork; otherwise
            // they keep what they last showed.
            if (eventView.FirstArtworkFilePath == null)
            {
                FirstBranchArtwork.style.display = DisplayStyle.None;
            }
            else
            {
                FirstBranchArtwork.style.display = DisplayStyle.Flex;
                FirstBranchArtwork.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(eventView.FirstArtworkFilePath));
                FirstCharacters.Update(eventView.FirstCharacters);
                FirstNonCharacters.Update(eventView.FirstNonCharacters);
            }

            if (eventView.SecondArtworkFilePath == null)
            {
                SecondBranchArtwork.style.display = DisplayStyle.None;
            }
            else
            {
                SecondBranchArtwork.style.display = DisplayStyle.Flex;
                SecondBranchArtwork.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(eventView.SecondArtworkFilePath));
                SecondCharacters.Update(eventView.SecondCharacters);
                SecondNonCharacters.Update(eventView.SecondNonCharacters);
            }

            // The first branch's resolution alone picks the layout for both buttons. With no
            // resolution, effects come before the text. Otherwise the text comes first so the
            // resolution can later be appended below the effects.
            if (String.IsNullOrEmpty(eventView.FirstChoiceResolution))
            {
                FirstBranchButton.text = $"<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{eventView.FirstChoiceEffects}</color>\n\n{eventView.FirstChoiceText}";
                SecondBranchButton.text = $"<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{eventView.SecondChoiceEffects}</color>\n\n{eventView.SecondChoiceText}";
            }
            else
            {
                FirstBranchButton.text = $"{eventView.FirstChoiceText}\n\n<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{eventView.FirstChoiceEffects}</color>";
                SecondBranchButton.text = $"{eventView.SecondChoiceText}\n\n<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{eventView.SecondChoiceEffects}</color>";
            }

            // Both buttons are re-enabled because ChoiceMade may have disabled one for the
            // previous event.
            FirstBranchButton.SetEnabled(true);
            SecondBranchButton.SetEnabled(true);

            PrevEventView = eventView;
        }
    }

    private void ChoiceMade(int index)
    {
        // Confirms on a second click of the same button, or on any click when there is no
        // resolution to reveal. This relies on Update having set PrevEventView with a non-null
        // view first.
        if (ChoiceMadeIndex == index || String.IsNullOrEmpty(PrevEventView.FirstChoiceResolution))
        {
            // Chose the same index, or there's no resolution text.
            Hide();
            StoryContinuationChosenByIndex?.Invoke(index);
            return;
        }

        // The value is read at click time, so console changes apply to the next choice.
        bool disableAlternateChoice = DisableAlternateContinuation.Value == 1;

        ChoiceMadeIndex = index;

        if (index == 0)
        {
            // The base text "Text\n\n<effects>" becomes "Text\n\n<effects>\n\nResolution".
            FirstBranchButton.text += $"\n\n{PrevEventView.FirstChoiceResolution}";

            if (disableAlternateChoice)
            {
                SecondBranchButton.SetEnabled(false);
            }
            else
            {
                // This restores the other button's base text and drops any resolution appended
                // earlier. It stays enabled, so clicking it switches the pending choice and shows
                // its own resolution.
                SecondBranchButton.text = $"{PrevEventView.SecondChoiceText}\n\n<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{PrevEventView.SecondChoiceEffects}</color>";
            }
        }
        else
        {
            if (disableAlternateChoice)
            {
                FirstBranchButton.SetEnabled(false);
            }
            else
            {
                FirstBranchButton.text = $"{PrevEventView.FirstChoiceText}\n\n<color={UnityHelper.ToHexString(StyleConstants.SecondaryTextColor)}>{PrevEventView.FirstChoiceEffects}</color>";
            }

            // The second branch's resolution is appended after the first button has been handled.
            SecondBranchButton.text += $"\n\n{PrevEventView.SecondChoiceResolution}";
        }
    }
}
