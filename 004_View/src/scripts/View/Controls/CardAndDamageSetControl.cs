/*
 * Lays out a horizontal, centred row of CardAndDamageControl items, one per DamageToCardView, and
 * merges their damage-change and hover events into its own. Child controls are created lazily and
 * kept in a pool. Update grows the pool when given more views than before and hides the surplus
 * when given fewer. Highlight calls locate a child by the card ID it currently shows.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Telmetra.Thronedream.View.Mouse;

namespace Telmetra.Thronedream.View.Controls;

internal class CardAndDamageSetControl : UIControl
{
	public event Action<CardView, int>? DamageModificationClicked;
	public event Action<CardView>? MouseEntered;
	public event Action<CardView>? MouseExited;

	/// <summary>
	/// Constructor arguments are kept so that Update can build new child controls on demand with
	/// the same services and the same side.
	/// </summary>
	readonly IAudioHelper AudioHelper;
	readonly IMouseHandlerService MouseHandlerService;
	readonly IImageCache ImageCache;
	readonly IViewParameters ViewParameters;
	readonly Tooltips.Tooltips.CardTooltipControl CardTooltipControl;
	readonly List<VisualElement> ControlContainers = [];
	readonly List<CardAndDamageControl> CardAndDamageControls = [];
	readonly bool IsPlayer;

	public CardAndDamageSetControl(
		IAudioHelper audioHelper,
		IMouseHandlerService mouseHandlerService,
		IImageCache imageCache,
		IViewParameters viewParameters,
		Tooltips.Tooltips.CardTooltipControl cardTooltipControl,
		bool isPlayer
		)
	{
		AudioHelper = audioHelper;
		MouseHandlerService = mouseHandlerService;
		ImageCache = imageCache;
		ViewParameters = viewParameters;
		CardTooltipControl = cardTooltipControl;
		IsPlayer = isPlayer;

		Root.style.flexDirection = FlexDirection.Row;
		Root.style.justifyContent = Justify.Center;
	}

	/// <summary>
	/// Example: a first call with three views creates three containers. A later call with one view
	/// updates child 0, leaves it shown, and hides containers 1 and 2 without discarding them. A
	/// later call with three views then reuses them and sets them back to Flex.
	/// </summary>
	public void Update(IReadOnlyList<DamageToCardView> cardViews)
	{
		for (var i = 0; i < cardViews.Count; i++) {
			if (i >= ControlContainers.Count) {
				var c = new VisualElement();
				ControlContainers.Add(c);
				Root.Add(c);

				CardAndDamageControl dc = new(AudioHelper, MouseHandlerService, ImageCache, ViewParameters, CardTooltipControl, IsPlayer);
				CardAndDamageControls.Add(dc);
				dc.DamageModificationClicked += (c, d) => DamageModificationClicked?.Invoke(c, d);
				dc.MouseEntered += c => MouseEntered?.Invoke(c);
				dc.MouseExited += c => MouseExited?.Invoke(c);
				c.Add(dc.Root);
			} else {
				ControlContainers[i].style.display = DisplayStyle.Flex;
			}

			var infoView = cardViews[i];

			CardAndDamageControls[i].Update(infoView);
			// Only the last container is kept from shrinking, so when the row is too narrow the
			// earlier cards give up width and the final one keeps its size.
			if (i == cardViews.Count - 1) {
				ControlContainers[i].style.flexShrink = 0f;
			}
			else {
				ControlContainers[i].style.flexShrink = 1f;
			}
		}

		for (var i = cardViews.Count; i < ControlContainers.Count; ++i) {
			ControlContainers[i].style.display = DisplayStyle.None;
		}
	}

	public void UpdateCardImageOverlayHighlight(int cardID, Color color)
	{
		// A negative index is treated as no match, and nothing is changed.
		var match = CardAndDamageControls.IndexOfFirst(c => c.CardID == cardID);
		if (match >= 0) {
			CardAndDamageControls[match].UpdateImageOverlayHighlight(color);
		}
	}

	/// <summary>
	/// Clears every child in the pool, including the hidden ones.
	/// </summary>
	public void ClearHandImageOverlayHighlights()
	{
		for (var i = 0; i < CardAndDamageControls.Count; i++) {
			CardAndDamageControls[i].ClearImageOverlayHighlight();
		}
	}

	public void HighlightDependencyLink(int cardID, Color color)
	{
		var match = CardAndDamageControls.IndexOfFirst(c => c.CardID == cardID);
		if (match >= 0) {
			CardAndDamageControls[match].UpdateDependecyBorderColor(color);
		}
	}

	public void ClearDependencyLinkHighlights()
	{
		for (var i = 0; i < CardAndDamageControls.Count; i++) {
			CardAndDamageControls[i].ResetDependencyBorderColor();
		}
	}
}
