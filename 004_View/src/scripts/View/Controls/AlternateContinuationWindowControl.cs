/*
 * Builds a two-slot continuation window where each slot holds an event card and a set of related
 * story elements. The window re-raises their mouse and click events to listeners as slot indices.
 * The constructor creates both card controls and both story-element controls, wires their events,
 * places them into the named card containers from the window's layout, and starts the window
 * hidden. Update then fills slots in order from the supplied lists and hides any slot with no
 * card. UpdateCardHighlight targets a single slot by index.
 */
using DG.Tweening;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.ViewModel;
using System.Collections.Immutable;
using UnityEngine.UIElements;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.ViewModel.State;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Tooltips.Tooltips;

namespace Telmetra.Thronedream.View.Controls;

internal class AlternateContinuationWindowControl : WindowControl, ISimpleContinuationWindowControl
{

	private readonly IViewParameters ViewParameters;
	private readonly IAudioService AudioService;
	private readonly ImmutableArray<VisualElement> CardContainers;
	private readonly ImmutableArray<EventCardControl> CardControls;
	private readonly ImmutableArray<StoryElementSetControl> StoryElementSetControls;


	public event Action<int>? CardClickedByIndex;
	public event Action<int>? CardMouseEnterByIndex;
	public event Action<int>? CardMouseExitByIndex;
	public event Action<VisibleStoryElementView>? StoryElementMouseEntered;
	public event Action<VisibleStoryElementView>? StoryElementMouseExited;

	public AlternateContinuationWindowControl(
		IViewParameters viewParameters,
		IAudioService audioService,
		IAudioHelper audioHelper,
		IMouseHandlerService mouseHandlerService,
		IImageCache imageCache,
		UIMouseService uiMouseService,
		CardTooltipControl cardTooltipControl,
		TextTooltipControl textTooltipControl,
		[FromKeyedServices("Root UI Document")] UIDocument uiDocument
		)
		: base(audioHelper, mouseHandlerService, uiMouseService, "AlternateContinuationWindow", "alternate-continuation-window-control", "window-panel", "minimize-button", uiDocument)
	{
		this.ViewParameters = viewParameters;

		AudioService = audioService;

		Root.Q<VisualElement>("cards-container");
		// Exactly two story-element sets are made, one per card slot. Index 0 and index 1 here
		// must line up with the card controls and containers below, because Update uses the same
		// index for all three arrays.
		List<StoryElementSetControl> storyElementViewControls = [
			new(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl),
			new(imageCache, mouseHandlerService, textTooltipControl, cardTooltipControl)
		];

		storyElementViewControls[0].MouseEntered += se => StoryElementMouseEntered?.Invoke(se);
		storyElementViewControls[0].MouseExited += se => StoryElementMouseExited?.Invoke(se);
		// Each set is centred in a fixed 286 by 148 box, so both slots get the same area.
		storyElementViewControls[0].Root.style.justifyContent = Justify.Center;
		storyElementViewControls[0].Root.style.width = 286;
		storyElementViewControls[0].Root.style.height = 148;

		storyElementViewControls[1].MouseEntered += se => StoryElementMouseEntered?.Invoke(se);
		storyElementViewControls[1].MouseExited += se => StoryElementMouseExited?.Invoke(se);
		storyElementViewControls[1].Root.style.justifyContent = Justify.Center;
		storyElementViewControls[1].Root.style.width = 286;
		storyElementViewControls[1].Root.style.height = 148;

		List<VisualElement> containers = [];

		List<EventCardControl> cardControls = [
			new(mouseHandlerService, imageCache),
			new(mouseHandlerService, imageCache)
		];

		// These lambdas ignore the card the control passes and report the fixed slot index
		// instead, so listeners identify a choice by its position, not by its card.
		cardControls[0].Clicked += _ => CardClickedByIndex?.Invoke(0);
		cardControls[0].MouseEntered += _ => CardMouseEnterByIndex?.Invoke(0);
		cardControls[0].MouseExited += _ => CardMouseExitByIndex?.Invoke(0);
		var container0 = Root.Q<VisualElement>("card-0-container");
		containers.Add(container0);
		// Within a container the card is added before its story elements, which sets their order
		// in the layout.
		container0.Add(cardControls[0].Root);
		container0.Add(storyElementViewControls[0].Root);

		cardControls[1].Clicked += _ => CardClickedByIndex?.Invoke(1);
		cardControls[1].MouseEntered += _ => CardMouseEnterByIndex?.Invoke(1);
		cardControls[1].MouseExited += _ => CardMouseExitByIndex?.Invoke(1);
		var container1 = Root.Q<VisualElement>("card-1-container");
		containers.Add(container1);
		container1.Add(cardControls[1].Root);
		container1.Add(storyElementViewControls[1].Root);

		CardContainers = containers.ToImmutableArray();
		CardControls = cardControls.ToImmutableArray();
		StoryElementSetControls = storyElementViewControls.ToImmutableArray();

		Hide();
	}

	/// <summary>
	/// Slots are matched to cards by position. With one card, slot 0 is shown and slot 1 hidden,
	/// and any cards past the second are ignored. relatedStoryElements is read at the same index as
	/// cards, so it needs at least as many entries as there are shown cards. showStoryElements only
	/// toggles visibility, and the sets are still given their data.
	/// </summary>
	public void Update(IReadOnlyList<CardView> cards, IReadOnlyList<IReadOnlyList<VisibleStoryElementView>> relatedStoryElements, string title, bool showStoryElements)
	{
		WindowTitleLabel.text = title;

		for (var i = 0; i < CardContainers.Length; i++)
		{
			if (i < cards.Count)
			{
				CardContainers[i].style.display = DisplayStyle.Flex;
				CardControls[i].Update(cards[i]);
				StoryElementSetControls[i].Update(relatedStoryElements[i]);
				StoryElementSetControls[i].Root.style.display = showStoryElements ? DisplayStyle.Flex : DisplayStyle.None;
			}
			else
			{
				// A hidden slot keeps whatever card and story elements it last showed; only its
				// container's display changes.
				CardContainers[i].style.display = DisplayStyle.None;
			}
		}
	}

	/// <summary>
	/// idx is used directly as an index into the two card controls, so it must be 0 or 1.
	/// </summary>
	public void UpdateCardHighlight(int idx, Color color)
	{
		CardControls[idx].UpdateCardHighlight(color);
	}

	readonly List<Vector3> CardWorldBoundPositionsOnHide = [];
	public async Task AnimateCardPicked(int idx)
	{
		await Task.CompletedTask;
	}
}
