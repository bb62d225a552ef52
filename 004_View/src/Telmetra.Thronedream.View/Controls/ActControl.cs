/*
 * Fills the act panel with the objective, bulleted goals, turns left, reward text and turn number,
 * and shows a tooltip icon for a reward card when one exists. The panel is hidden while the act is
 * missing, has no mechanical goal or is still being generated.
 */
using System;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class ActControl : UIControl
{
    private readonly Label TextLabel;
    private readonly Label TurnLabel;
    
    private readonly VisualElement RewardIcon;
    private readonly CardTooltip RewardCardTooltip;

    public ActControl(CardTooltipControl cardTooltipControl) : base("Act", "act-control")
    {
        TextLabel = Root.Q<Label>("text-label");
        TurnLabel = Root.Q<Label>("turn-label");
        
        RewardIcon = Root.Q<VisualElement>("reward-icon");
        RewardCardTooltip = cardTooltipControl.AddTooltipTo(RewardIcon);
    }

    public void Update(ActView actView)
    {
        if (actView is null || actView.MechanicalGoal is null || actView.IsActBeingGenerated)
        {
            Hide();
            return;
        }

        // Only acts 1 to 3 have a reward text, and any other number shows "Unknown Reward".
        string rewardText = actView.NumAct switch
        {
            1 => "Complete Act I +",
            2 => "Complete Act II +",
            3 => "Win the Game",
            _ => "Unknown Reward"
        };

        // Each line of the mechanical goal becomes a bullet, so "A\nB" turns into the two lines "
        // • A" and "  • B".
        TextLabel.text = $"<b>Objective</b>: {actView.NarrativeGoal}\n\n  • {string.Join("\n  • ", actView.MechanicalGoal.Split("\n"))}" +
                 $"\n  • <b>{actView.TurnsLeft}</b> Turns Left" +
                 $"\n\n<b>Reward</b>: {rewardText}";
        
        // Without a reward card the icon is hidden and the tooltip card is cleared, so no earlier
        // card lingers.
        if (actView.RewardCardView is null)
        {
            RewardIcon.style.display = DisplayStyle.None;
            RewardCardTooltip.SetCard(null);
        }
        else
        {
            RewardIcon.style.display = DisplayStyle.Flex;
            RewardCardTooltip.SetCard(actView.RewardCardView);
            if (actView.NumAct == 1)
            {
                RewardIcon.style.left = new StyleLength(new Length(189f));
            }
            else
            {
                RewardIcon.style.left = new StyleLength(new Length(194f));
            }
        }

        TurnLabel.text = $"Turn: {actView.NumTurn}";

        Show();
    }
}
