/*
 * A small popup that shows text and an optional OK button; the button hides the popup and raises
 * OnOkButtonClicked. The popup starts hidden. AnimateWindowResizingFromOffset plays an entrance:
 * the window grows out of a given point to its current inline left/top position while fading in.
 * Scale, position and opacity run together in one sequence.
 */
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Services;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

public class SmallEventControl : UIControl
{
    public event Action OnOkButtonClicked;

    private readonly Label TextLabel;
    private readonly Button OKButton;

    public SmallEventControl(IAudioHelper audioHelper) : base("SmallEvent", "small-event-control")
    {
        TextLabel = Root.Q<Label>("text-label");
        OKButton = Root.Q<Button>("ok-button");

        audioHelper.AddClickSound(OKButton);
        OKButton.clicked += () =>
        {
            Hide();
            OnOkButtonClicked?.Invoke();
        };

        Hide();
    }

    public void UpdateText(string text, bool showOKButton = true)
    {
        TextLabel.text = text;
        // Display None takes the button out of the layout instead of just hiding it.
        OKButton.style.display = showOKButton ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public async Task AnimateWindowResizingFromOffset(Vector2 point, float duration)
    {
        // Set to invisible and yield before the animation starts, so the window is not seen at
        // full size first.
        Root.style.opacity = 0;
        await Task.Yield();

        Sequence sequence = DOTween.Sequence();
        // Read from the inline left/top styles, so these must already be set as lengths before
        // calling.
        Vector2 finalPoint = new Vector2(Root.style.left.value.value, Root.style.top.value.value);
        // This is an offset from the final position. Point (100,50) with final (300,200) gives
        // (-200,-150); tweening it to zero moves left from 100 to 300.
        Vector2 startPoint = point - new Vector2(Root.style.left.value.value, Root.style.top.value.value);

        sequence.Join(DOVirtual.Vector2(startPoint, Vector2.zero, duration, (Vector2 value) =>
        {
            Root.style.left = new Length(value.x + finalPoint.x);
            Root.style.top = new Length(value.y + finalPoint.y);
        }).SetEase(Ease.OutSine));
        sequence.Join(DOVirtual.Vector2(Vector2.zero, Vector2.one, duration, (Vector2 value) =>
        {
            Root.style.scale = value;
        }).SetEase(Ease.OutSine));
        sequence.Join(DOVirtual.Float(0, 1, duration, (float value) =>
        {
            Root.style.opacity = value;
        }).SetEase(Ease.OutCubic));

        // Completes only when all three joined tweens have finished.
        await sequence.WaitForCompletionAsync();
    }
}
