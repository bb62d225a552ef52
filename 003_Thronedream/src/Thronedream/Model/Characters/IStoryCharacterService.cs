/*
 * Generated character details are first converted asynchronously into story characters. Those
 * characters, together with the current state, are used to resolve a name to a visible story
 * element, which may be null. Lists of visible elements are then folded into the state or have
 * their salience updated, and both steps take optional increase and decrease multipliers that
 * default to 1.0.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Characters;

internal interface IStoryCharacterService
{
    Task<ImmutableArray<StoryCharacter>> ToStoryCharactersAsync(IReadOnlyList<StoryCharacterDetails> newCharacters);
    IVisibleStoryElement? GetVisibleStoryCharacter(GameState state, string name, IReadOnlyList<StoryCharacter> newCharacters);
    GameState IncorporateNewCharacters(GameState state, IReadOnlyList<IVisibleStoryElement> characters, double anticipatedSalienceIncreaseMultiplier = 1.0, double anticipatedSalienceDecreaseMultiplier = 1.0);
    GameState UpdateSaliency(GameState state, IReadOnlyList<IVisibleStoryElement> characters, double increaseMultiplier = 1.0, double decreaseMultiplier = 1.0);
}
