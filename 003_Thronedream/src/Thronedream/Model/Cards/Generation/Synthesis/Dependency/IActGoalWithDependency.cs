using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;

/// <summary>Indicates an act goal that could require a dependency card.</summary>
internal interface IActGoalWithDependency
{
    /// <summary>Indicates whether the card type is a card type that could participate in the dependency.</summary>
    bool IsRelevantCardType(CardType cardType);
}
