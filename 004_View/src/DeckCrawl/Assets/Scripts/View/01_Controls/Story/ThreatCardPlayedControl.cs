/*
 * Shows a dialog for a played threat card: the card drawn at double size, a copy count when more
 * than one copy was created, and optionally a short event text with its related characters. Mouse
 * enter and exit events from the card and from the character set are re-raised to the owner
 * through this control's own events. Update fills the dialog from a card and an optional event.
 * The OK button hides the dialog and then raises OkButtonClicked.
 */
namespace Telmetra.Thronedream.View.Controls;

using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ThreatCardPlayedControl
    : UIControl
{
    private readonly Label TitleLabel;
    private readonly Label NumCopiesLabel;
    private readonly CardControl CardControl;
    private readonly VisualElement SmallEventPanel;
    private readonly Label EventTitleLabel;
    private readonly Label EventTextLabel;
    private readonly StoryElementSetControl StoryElementSetControl;

    public event Action OkButtonClicked;

    public event Action<CardView> MouseEntered;
    public event Action<CardView> MouseExited;

    public event Action<VisibleStoryElementView> StoryElementMouseEntered;
    public event Action<VisibleStoryElementView> StoryElementMouseExited;

    public ThreatCardPlayedControl(
        IAudioHelper audioHelper,
        IMouseHandlerService mouseHandlerService,
        IImageCache imageCache,
        TextTooltipControl textTooltipControl,
        CardTooltipControl cardTooltipControl)
        : base("ThreatCardPlayed", "threat-card-played-control")
    {
        this.TitleLabel = this.Root.Q<Label>("title-label");

        this.CardControl = new (mouseHandlerService, imageCache, null, null, textTooltipControl, false);
        this.Root.Q<VisualElement>("card-container").Add(this.CardControl.Root);
        // Scaling from the top-left corner keeps the doubled card anchored to the container's
        // corner; scale is a transform, so layout still uses the card's unscaled size.
        this.CardControl.Root.style.scale = new StyleScale(new Vector2(2F, 2F));
        this.CardControl.Root.style.transformOrigin = new StyleTransformOrigin(new TransformOrigin(0F, 0F));
        this.CardControl.MouseEntered += (c) => this.MouseEntered?.Invoke(c);
        this.CardControl.MouseExited += (c) => this.MouseExited?.Invoke(c);

        this.NumCopiesLabel = this.Root.Q<Label>("num-copies-label");

        this.SmallEventPanel = this.Root.Q<VisualElement>("small-event-panel");

        this.EventTitleLabel = this.Root.Q<Label>("event-title-label");
        this.EventTextLabel = this.Root.Q<Label>("event-text-label");

        this.StoryElementSetControl = new (imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl);
        this.StoryElementSetControl.MouseEntered += (se) => this.StoryElementMouseEntered?.Invoke(se);
        this.StoryElementSetControl.MouseExited += (se) => this.StoryElementMouseExited?.Invoke(se);
        this.StoryElementSetControl.Root.style.justifyContent = Justify.Center;
        this.Root.Q<VisualElement>("related-characters-container").Add(this.StoryElementSetControl.Root);

        var okButton = this.Root.Q<Button>("ok-button");
        audioHelper.AddClickSound(okButton);
        okButton.clicked += () =>
        {
            // Hiding first means OkButtonClicked handlers run with the dialog already hidden and
            // can show it again with new data.
            this.Hide();
            this.OkButtonClicked?.Invoke();
        };

        this.Hide();
    }

    public void Update(CardView card, SmallEventView smallEvent)
    {
        // A count of 1 hides the copy label and uses the singular title; any other count, such as
        // 3, shows "x3" and the plural title.
        if (card.NumCopiesCreatedOnPlay == 1)
        {
            this.NumCopiesLabel.style.display = DisplayStyle.None;
            this.TitleLabel.text = "Threat Card Played";
        }
        else
        {
            this.NumCopiesLabel.style.display = DisplayStyle.Flex;

            this.NumCopiesLabel.text = $"x{card.NumCopiesCreatedOnPlay}";
            this.TitleLabel.text = "Threat Cards Played";
        }

        this.CardControl.Update(card, false);

        // The event panel is skipped when there is no event or when its text equals the card's
        // flavour text, so the same text does not appear twice.
        if (smallEvent == null || smallEvent.Text == card.FlavourText)
        {
            this.SmallEventPanel.style.display = DisplayStyle.None;
        }
        else
        {
            this.SmallEventPanel.style.display = DisplayStyle.Flex;

            // The event panel reuses the card's name as its title.
            this.EventTitleLabel.text = card.Name;
            this.EventTextLabel.text = smallEvent.Text;
            
            // With no characters the set is hidden and the text loses its top margin; otherwise
            // the set shows the characters and a 4-unit top margin separates the text from the
            // element above it.
            if (smallEvent.Characters.Length == 0)
            {
                this.StoryElementSetControl.Hide();
                this.EventTextLabel.style.marginTop = 0;
            }
            else
            {
                this.StoryElementSetControl.Update(smallEvent.Characters);
                this.StoryElementSetControl.Show();
                this.EventTextLabel.style.marginTop = 4;
            }
        }
    }
}
