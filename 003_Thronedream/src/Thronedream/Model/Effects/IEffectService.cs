using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Effects;

/// <summary>
/// RemoveEffect and ReplaceEffect return new Card instances and leave every GameState untouched, so
/// callers must store the result, e.g. through ICardService.Update. The effect queries run the
/// location pillaged check unless ignoreLocationPillagedCheck is true. The in-play queries cover
/// both owners by default. WriteEffect defaults to no cost and no exertion.
/// </summary>
public interface IEffectService
{
    /// <summary>Returns a new card without the effect.</summary>
    Card RemoveEffect(Card card, IEffect effect);
    
    /// <summary>Returns a new card with one effect swapped for another.</summary>
    Card ReplaceEffect(Card card, IEffect oldEffect, IEffect newEffect);
    
    /// <summary>Returns true if the values of corresponding effects in each of the sets of effects are similar.</summary>
    bool AreSimilar(ImmutableArray<IEffect> effects, ImmutableArray<IEffect> otherEffects);

    /// <summary>Outputs a user-friendly description of a card effect.</summary>
    string WriteEffect(GameState state, string description, ResourceAmount cost = default, bool exertsCard = false);

    /// <summary>Outputs a user-friendly description of a card effect.</summary>
    /// <remarks>Localizes the card reference issues e.g. `exerts this card` to `This card is exerted` where `This card` is replaced with a link.</remarks>
    string WriteEffect(GameState state, Card card, IEffect effect);

    /// <summary>Outputs a snippet for use on the card, splitting up effects long and short.</summary>
    (string effectText, string shortEffects) WriteEffects(GameState state, Card card, ImmutableArray<IEffect> effects);
    
    /// <summary>Retrieves the first instance of an effect from the card.</summary>
    T GetEffect<T>(GameState state, Card card, bool ignoreLocationPillagedCheck = false) where T : IEffect;
    
    /// <summary>Retrieves all instances of an effect from the card.</summary>
    ImmutableArray<T> GetEffects<T>(GameState state, Card card, bool ignoreLocationPillagedCheck = false) where T : IEffect;
    
    /// <summary>Retrieves all instances of an effect in play</summary>
    ImmutableArray<T> GetEffectsInPlay<T>(GameState state, bool ignoreLocationPillagedCheck = false, CardOwnershipQuery ownershipQuery = CardOwnershipQuery.Both) where T : IEffect;
    
    /// <summary>Retrieves all instances and source cards of an effect in play</summary>
    ImmutableArray<(Card Card, T Effect)> GetCardEffectsInPlay<T>(GameState state, bool ignoreLocationPillagedCheck = false, CardOwnershipQuery ownershipQuery = CardOwnershipQuery.Both) where T : IEffect;
}
