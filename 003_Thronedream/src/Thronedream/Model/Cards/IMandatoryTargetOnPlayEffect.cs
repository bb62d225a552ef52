namespace Telmetra.Thronedream.Model.Cards;

/// <summary>Indicates that an effect requires a target to be playable.</summary>
internal interface IMandatoryTargetOnPlayEffect
{
    /// <summary>Indicate whether the context supports a valid selection of targets.</summary>
    bool HasTargets(GameState state, Card card, IServiceProvider serviceProvider);
}
