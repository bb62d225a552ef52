using System;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Targetting
{
    /// <summary>What a card does with the target the player selects for it.</summary>
    public interface IOnTargetInteracted
    {
        GameState OnTargetSelected(GameState state, Card card, int targetID, IServiceProvider serviceProvider);

        string GetTargetInstruction(GameState state, Card card, int targetID, IServiceProvider serviceProvider);
    }
}
