/*
 * Renders one story entry as a row: a picture, text beside or below it, optional card icons with
 * tooltips, a turn label and a set of characters. The constructor looks up the named child
 * elements once and builds two character set controls. Update is then called again with each new
 * view and changes what is shown by toggling display styles instead of rebuilding elements.
 * Secondary card icons are created only when needed and kept in two parallel lists, so later calls
 * reuse them. The DivClass string picks one of four layouts, and any other value throws.
 */
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class StoryRowControl : UIControl
{
    private readonly IImageCache ImageCache;
    private readonly CardTooltipControl CardTooltipControl;
    private readonly VisualElement ThreatCharactersContainer;
    private readonly Label LeftTextLabel;
    private readonly VisualElement ImageContainer;
    private readonly VisualElement CardIconOnImage;
    private readonly Label BottomTextLabel;
    private readonly VisualElement SecondaryCardsContainer;
    private readonly Label TurnLabel;
    private readonly StoryElementSetControl ThreatCharactersSetControl;
    private readonly StoryElementSetControl CharacterSetControl;
    private readonly CardTooltip CardIconOnImageTooltip;
    /// <summary>
    /// Assigned first in Update, so it holds the latest view even when that call throws for an
    /// unknown DivClass.
    /// </summary>
    public StoryElementView StoryElementView { get; private set; }

    /// <summary>
    /// Parallel to SecondaryCardTooltips: index i in both belongs to the same icon. Both lists only
    /// grow, and surplus icons are hidden, not removed.
    /// </summary>
    private readonly List<VisualElement> SecondaryCardIcons = new();
    private readonly List<CardTooltip> SecondaryCardTooltips = new();

    public StoryRowControl(IImageCache imageCache, TextTooltipControl textTooltipControl, CardTooltipControl cardTooltipControl)
        : base(nameof(StoryRowControl), "story-row-control")
    {
        ImageCache = imageCache;
        CardTooltipControl = cardTooltipControl;
        ThreatCharactersContainer = Root.Q<VisualElement>("threat-characters-container");
        LeftTextLabel = Root.Q<Label>("left-text-label");
        ImageContainer = Root.Q<VisualElement>("image-container");
        CardIconOnImage = Root.Q<VisualElement>("card-icon-on-image");
        BottomTextLabel = Root.Q<Label>("bottom-text-label");
        SecondaryCardsContainer = Root.Q<VisualElement>("secondary-cards-container");
        TurnLabel = Root.Q<Label>("turn-label");

        // The primary icon's tooltip is attached once here, and Update only swaps the card it
        // shows.
        CardIconOnImageTooltip = cardTooltipControl.AddTooltipTo(CardIconOnImage);

        ThreatCharactersSetControl = new StoryElementSetControl(imageCache, null, textTooltipControl, cardTooltipControl);
        ThreatCharactersSetControl.Root.style.justifyContent = Justify.Center;
        // This set sits inside ThreatCharactersContainer, so Update hides it through the
        // container, while the other set is hidden through its own Root.
        ThreatCharactersContainer.Add(ThreatCharactersSetControl.Root);

        CharacterSetControl = new StoryElementSetControl(imageCache, null, textTooltipControl, cardTooltipControl);
        CharacterSetControl.Root.style.justifyContent = Justify.FlexEnd;
        Root.Q<VisualElement>("characters-container").Add(CharacterSetControl.Root);
    }

    public void Update(StoryElementView storyElementView, bool showCardTooltips, bool showTurnNumbers)
    {
        StoryElementView = storyElementView;

        // When hidden, the tooltip keeps whatever card it was last given.
        if (showCardTooltips && storyElementView.PrimaryCard != null)
        {
            CardIconOnImage.style.display = DisplayStyle.Flex;
            CardIconOnImageTooltip.SetCard(storyElementView.PrimaryCard);
        }
        else
        {
            CardIconOnImage.style.display = DisplayStyle.None;
        }

        if (showCardTooltips && storyElementView.SecondaryCards.Length > 0)
        {
            SecondaryCardsContainer.style.display = DisplayStyle.Flex;

            for (int i = 0; i < storyElementView.SecondaryCards.Length; i++)
            {
                CardView card = storyElementView.SecondaryCards[i];
                // Example: a first call with 3 cards creates icons 0 to 2. A call with 1 card
                // reuses icon 0 and hides 1 and 2. A later call with 4 cards shows 0 to 2 again
                // and creates icon 3.
                if (i >= SecondaryCardIcons.Count)
                {
                    var cardIcon = new VisualElement()
                    {
                        name = $"secondary-card-icon-{i}",
                    };
                    cardIcon.style.backgroundImage = ImageCache.GetTexture("resource:UI/card-icon");
                    cardIcon.style.unityBackgroundImageTintColor = new StyleColor(new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0.9f));
                    cardIcon.style.marginRight = 8;
                    cardIcon.style.width = 32;
                    cardIcon.style.height = 32;
                    SecondaryCardsContainer.Add(cardIcon);
                    SecondaryCardIcons.Add(cardIcon);
                    var tooltip = CardTooltipControl.AddTooltipTo(cardIcon);
                    SecondaryCardTooltips.Add(tooltip);
                }
                else
                {
                    // A reused icon may have been hidden by an earlier, shorter card list, so it
                    // is shown again here.
                    SecondaryCardIcons[i].style.display = DisplayStyle.Flex;
                }
                SecondaryCardTooltips[i].SetCard(card);
            }

            // Hides icons left over from a longer earlier list, so only as many icons as cards
            // stay visible.
            for (int i = storyElementView.SecondaryCards.Length; i < SecondaryCardIcons.Count; i++)
            {
                SecondaryCardIcons[i].style.display = DisplayStyle.None;
            }
        }
        else
        {
            // The icons and their tooltips are kept while hidden, ready for the next call that
            // shows cards.
            SecondaryCardsContainer.style.display = DisplayStyle.None;
        }

        if (showTurnNumbers)
        {
            // A TurnNumber of zero or less is shown as "?". For example, 7 gives "Turn: <b>7</b>",
            // where the b tags make the number bold.
            string turnNumberText = storyElementView.TurnNumber > 0 ? storyElementView.TurnNumber.ToString() : "?";
            TurnLabel.style.display = DisplayStyle.Flex;
            TurnLabel.text = "Turn: <b>" + turnNumberText + "</b>";
        }
        else
        {
            TurnLabel.style.display = DisplayStyle.None;
        }

        // Both character displays start hidden on every call. Only the full or side layout shows
        // one, and only when there are characters, so characters from an earlier view do not
        // linger.
        CharacterSetControl.Root.style.display = DisplayStyle.None;
        ThreatCharactersContainer.style.display = DisplayStyle.None;

        if (storyElementView.DivClass == "image-full")
        {
            // If the cache has no texture for ImageSrc, the default location image is used
            // instead.
            var image = ImageCache.GetTexture(storyElementView.ImageSrc) ?? ImageCache.GetTexture("resource:UI/default_location");
            ImageContainer.style.display = DisplayStyle.Flex;
            ImageContainer.style.maxWidth = 800;
            ImageContainer.style.minWidth = 800;
            // Keeps the image's aspect ratio at 800 wide using integer math. For example, a
            // 1024x512 image gives 512 * 800 / 1024 = 400, and any remainder is dropped.
            ImageContainer.style.minHeight = image.height * 800 / image.width;
            ImageContainer.style.maxHeight = image.height * 800 / image.width;
            LeftTextLabel.style.display = DisplayStyle.None;
            LeftTextLabel.style.width = 400;
            LeftTextLabel.style.minWidth = 400;
            BottomTextLabel.style.display = DisplayStyle.Flex;
            BottomTextLabel.style.marginTop = 16;
            ImageContainer.style.backgroundImage = image;
            BottomTextLabel.text = storyElementView.Text;
            // In the full layout, characters go in CharacterSetControl, which is aligned to the
            // end of its row.
            if (storyElementView.StoryCharacters.Length > 0)
            {
                CharacterSetControl.Update(storyElementView.StoryCharacters);
                CharacterSetControl.Root.style.display = DisplayStyle.Flex;
            }
        }
        else if (storyElementView.DivClass == "image-side")
        {
            var image = ImageCache.GetTexture(storyElementView.ImageSrc) ?? ImageCache.GetTexture("resource:UI/default_location");
            ImageContainer.style.display = DisplayStyle.Flex;
            ImageContainer.style.maxWidth = 400;
            ImageContainer.style.minWidth = 400;
            // Same aspect rule at 400 wide, so a 1024x512 image gets a height of 200.
            ImageContainer.style.minHeight = image.height * 400 / image.width;
            ImageContainer.style.maxHeight = image.height * 400 / image.width;
            LeftTextLabel.style.display = DisplayStyle.Flex;
            LeftTextLabel.style.width = 400;
            LeftTextLabel.style.minWidth = 400;
            BottomTextLabel.style.display = DisplayStyle.None;
            ImageContainer.style.backgroundImage = image;
            LeftTextLabel.text = storyElementView.Text;
            if (storyElementView.StoryCharacters.Length > 0)
            {
                // In the side layout, characters appear in the centred threat container instead.
                ThreatCharactersSetControl.Update(storyElementView.StoryCharacters);
                ThreatCharactersContainer.style.display = DisplayStyle.Flex;
            }
        }
        else if (storyElementView.DivClass == "image-side-small")
        {
            var image = ImageCache.GetTexture(storyElementView.ImageSrc) ?? ImageCache.GetTexture("resource:UI/default_location");
            ImageContainer.style.display = DisplayStyle.Flex;
            // A 200-wide image leaves room for the 600-wide text label set below.
            ImageContainer.style.maxWidth = 200;
            ImageContainer.style.minWidth = 200;
            ImageContainer.style.minHeight = image.height * 200 / image.width;
            ImageContainer.style.maxHeight = image.height * 200 / image.width;
            LeftTextLabel.style.display = DisplayStyle.Flex;
            LeftTextLabel.style.width = 600;
            LeftTextLabel.style.minWidth = 600;
            BottomTextLabel.style.display = DisplayStyle.None;
            ImageContainer.style.backgroundImage = image;
            // This layout shows no characters, so both character displays stay hidden from the
            // reset above.
            LeftTextLabel.text = storyElementView.Text;
        }
        else if (storyElementView.DivClass == "text-only")
        {
            ImageContainer.style.display = DisplayStyle.None;
            LeftTextLabel.style.display = DisplayStyle.None;
            BottomTextLabel.style.display = DisplayStyle.Flex;
            // No image sits above the text here, so its top margin goes back to zero after the
            // full layout's 16.
            BottomTextLabel.style.marginTop = 0;
            BottomTextLabel.text = storyElementView.Text;
        }
        else
        {
            // By this point the card icons and turn label are already updated and both character
            // displays are hidden.
            throw new NotImplementedException();
        }
    }
}
