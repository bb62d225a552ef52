/*
 * Pairs a card picture with a small damage counter whose decrement and increment buttons report a
 * requested change of one for the shown card. It wraps a CardControl, forwards that control's
 * hover events, and keeps the last DamageToCardView so button clicks can name the card. Update
 * must therefore run before the buttons are used. The highlight and border methods pass straight
 * through to the inner card.
 */
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;
using Telmetra.Thronedream.View.Mouse;

namespace Telmetra.Thronedream.View.Controls;

internal class CardAndDamageControl : UIControl
{
	public event Action<CardView, int>? DamageModificationClicked;
	public event Action<CardView>? MouseEntered;
	public event Action<CardView>? MouseExited;

	/// <summary>
	/// Yields -1 until Update has stored a view, so a lookup by card ID finds no match on a fresh
	/// control.
	/// </summary>
	public int CardID => View is { } ? View.Card.CardID : -1;


	private readonly VisualElement DamagePanel;

	private readonly CardControl CardControl;

	private readonly Button DecrementButton;
	private readonly Label DamageLabel;
	private readonly Button IncrementButton;


	private DamageToCardView? View;

	public CardAndDamageControl(
		IAudioHelper audioHelper,
		IMouseHandlerService mouseHandlerService,
		IImageCache imageCache,
		IViewParameters viewParameters,
		Tooltips.Tooltips.CardTooltipControl cardTooltipControl,
		bool isPlayer
		) :
		base("CardAndDamage", "card-and-damage-control")
	{
		DamagePanel = Root.Q<VisualElement>("damage-panel");

		DecrementButton = Root.Q<Button>("decrement-button");
		DamageLabel = Root.Q<Label>("damage-label");
		IncrementButton = Root.Q<Button>("increment-button");

		CardControl = new CardControl(
			mouseHandlerService,
			imageCache,
			viewParameters,
			cardTooltipControl,
			null,
			true
		);
		Root.Q<VisualElement>("card-container").Add(CardControl.Root);

		CardControl.MouseEntered += c => MouseEntered?.Invoke(c);
		CardControl.MouseExited += c => MouseExited?.Invoke(c);

		// Each click plays the click sound and then reports the card from the most recent Update
		// with a delta of -1 or +1. The buttons do not change the label themselves; it changes
		// only on the next Update.
		DecrementButton.clicked += () => {
			audioHelper.PlayClickSound();
			DamageModificationClicked?.Invoke(View.Card, -1);
		};

		IncrementButton.clicked += () => {
			audioHelper.PlayClickSound();
			DamageModificationClicked?.Invoke(View.Card, 1);
		};

		// For the player side, the root's children are stacked in reverse column order, and the
		// damage panel gets a 4-pixel bottom margin and no top margin.
		if (isPlayer) {
			Root.style.flexDirection = FlexDirection.ColumnReverse;
			DamagePanel.style.marginBottom = 4;
			DamagePanel.style.marginTop = 0;
		}
	}

	public void Update(DamageToCardView view)
	{
		View = view;

		CardControl.Update(view.Card, showExertion: false);

		// When the distribution can't be changed, both buttons are hidden. Otherwise both are
		// shown, and each is greyed out on its own when its direction is not allowed.
		if (!view.CanModifyDistribution) {
			DecrementButton.style.display = DisplayStyle.None;
			IncrementButton.style.display = DisplayStyle.None;
		}
		else {
			DecrementButton.style.display = DisplayStyle.Flex;
			IncrementButton.style.display = DisplayStyle.Flex;
			DecrementButton.SetEnabled(view.CanDecrement);
			IncrementButton.SetEnabled(view.CanIncrement);
		}

		DamageLabel.text = view.Damage.ToString();

		// Exactly one of the two text classes is left on the label, so switching IsDestroyed back
		// and forth never leaves both applied.
		if (view.IsDestroyed) {
			DamageLabel.RemoveFromClassList("positive-text");
			DamageLabel.AddToClassList("negative-text");
		}
		else {
			DamageLabel.RemoveFromClassList("negative-text");
			DamageLabel.AddToClassList("positive-text");
		}

	}

	public void UpdateImageOverlayHighlight(Color color)
	{
		CardControl.UpdateImageOverlayHighlight(color);
	}

	public void ClearImageOverlayHighlight()
	{
		CardControl.ClearImageOverlayHighlight();
	}

	public void UpdateDependecyBorderColor(Color color)
	{
		CardControl.UpdateDependecyBorderColor(color);
	}

	public void ResetDependencyBorderColor()
	{
		CardControl.ResetDependencyBorderColor();
	}
}
