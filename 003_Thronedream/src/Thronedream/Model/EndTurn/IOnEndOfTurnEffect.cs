using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.EndTurn;

/// <summary>Effect that triggers when the game ends the turn.</summary>
internal interface IOnEndOfTurnEffect : IEffect
{
    /// <summary>Indiates when the end-of-turn effect should be applied.</summary>
    EndOfTurnOrder Order { get; }
    
    (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider);
}
