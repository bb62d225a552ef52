using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;

/// <summary>Effects that can build dependencies on other effects implement IDependencyDefiningEffect.</summary>
/// <remarks>Enables creation of dependent cards and more complicated puzzles.</remarks>
internal interface IDependencyDefiningEffect
{
    /// <summary>Returns True if there are potentially dependent cards possible compatible with the effects on the card.</summary>
    bool AreCompatible(Card source, CardType targetCardType, ImmutableArray<IEffect> effects, IServiceProvider serviceProvider);
    
    /// <summary>Iterates over effects in the game, building dependency trees and calculate the weights.</summary>
    (ImmutableArray<(int CardID, ImmutableArray<IEffect> Effects)> Dependencies, ImmutableRandom Random) GetPossibleDependencies(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects, IServiceProvider serviceProvider);
}
