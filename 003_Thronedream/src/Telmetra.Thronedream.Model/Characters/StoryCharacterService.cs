/*
 * Keeps the story characters and their saliency, a score updated as an exponential moving average
 * whose factor Alpha comes from the configured window size. ToStoryCharactersAsync downloads every
 * character's image concurrently and builds StoryCharacter records with saliency zero.
 * IncorporateNewCharacters adds names not yet known as story characters or cards, seeding their
 * saliency just under where a top-N character is expected to fall. UpdateSaliency then moves each
 * character toward 1 if it is mentioned and toward 0 if it is not.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Characters; 

internal class StoryCharacterService : IStoryCharacterService
{
	private readonly IGameParameters GameParameters;
	private readonly IEnrichmentClient EnrichmentClient;
	private readonly double Alpha;

	public StoryCharacterService(IGameParameters gameParameters, IEnrichmentClient enrichmentClient)
	{
		this.GameParameters = gameParameters;
		this.EnrichmentClient = enrichmentClient;
		// This is the usual moving-average factor 2/(N+1); for example, a window of 9 gives Alpha
		// 0.2.
		Alpha = 2d / (GameParameters.StoryCharacterSaliencyWindowSize + 1);
	}

	public async Task<ImmutableArray<StoryCharacter>> ToStoryCharactersAsync(
		IReadOnlyList<Core.Operations.StoryCharacterDetails> newCharacters
		)
	{
		List<Task<string>> imageDownloadTasks = new List<Task<string>>();
		foreach (var details in newCharacters)
		{
			imageDownloadTasks.Add(EnrichmentClient.DownloadImageAsync(details.ImageURL));
		}
		// After WhenAll, Result returns at once and images are matched to details by index. A
		// failed download makes the await throw, so nothing is returned.
		await Task.WhenAll(imageDownloadTasks);
		var results = new List<StoryCharacter>();
		for (int i = 0; i < newCharacters.Count; i++)
		{
			var details = newCharacters[i];
			var character = new StoryCharacter(details.Name, details.Description, imageDownloadTasks[i].Result, 0.0);
			results.Add(character);
		}
		return results.ToImmutableArray();
	}

	public IVisibleStoryElement? GetVisibleStoryCharacter(GameState state, string name, IReadOnlyList<StoryCharacter> newCharacters)
	{
		// Lookup order is existing story characters, then cards in the state, then the supplied
		// new characters; the result is null if the name is in none of them.
		var result = state.StoryCharacters.FirstOrDefault(c => c.Name == name) as IVisibleStoryElement;
		if (result is null)
		{
			var card = state.CardList.FirstOrDefault(c => c.Name == name);
			if (card is not null)
			{
				return card;
			}
			else
			{
				result = newCharacters.FirstOrDefault(c => c.Name == name);
			}
		}
		return result;
	}

	public GameState IncorporateNewCharacters(GameState state,
		IReadOnlyList<IVisibleStoryElement> characters,
		double anticipatedSalienceIncreaseMultiplier,
		double anticipatedSalienceDecreaseMultiplier)
	{
		foreach (var character in characters)
		{
			// Because the state is updated on each pass, a name repeated in characters is added
			// only once.
			if (!state.StoryCharacters.Any(c => c.Name == character.Name) &&
				!state.CardList.Any(c => c.Name == character.Name)
				)
			{
				// 0.25 is kept when there are no story characters yet; otherwise the anticipated
				// value below can lower it.
				double initSaliency = 0.25;
				if (state.StoryCharacters.Count > 0)
				{
					// Sorting by descending saliency and taking the last of the first N picks the
					// N-th most salient character, or the least salient one when fewer than N
					// exist.
					StoryCharacter? minSaliencyCharacter = state.StoryCharacters
						.OrderByDescending(c => c.Saliency)
						.Take(GameParameters.EventRelateFromTopNCharacters_NonPivotal)
						.LastOrDefault();
					if (minSaliencyCharacter is not null)
					{
						double anticipatedSaliency = minSaliencyCharacter.Saliency;
						// We need to anticipate the news saliencies of characters after
						// updating the saliency of the last one from our list. (saliency
						// of the last one from our list mentioned in this event).
						anticipatedSaliency = CalculateNewSaliency(0.0, anticipatedSaliency, anticipatedSalienceDecreaseMultiplier);
						// Worked example with Alpha 0.2, both multipliers 1 and an N-th saliency
						// of 0.5: decay gives 0.4 and the target becomes 0.39. The inverse then
						// gives (0.39 - 0.2) / 0.8 = 0.2375, so a newcomer mentioned once rises to
						// 0.39, just under 0.4.
						anticipatedSaliency = CalculateOldSaliencyToGetNewSaliencyAfterIncrease(
							value: 1.0,
							newSaliency: anticipatedSaliency - 0.01, // decrement it a little to make sure our filtering code results in a living character being selected
							increaseMultiplier: anticipatedSalienceIncreaseMultiplier);

						// The result is clamped to [0, 0.25], so a negative inverse, which occurs
						// when the target is below multipliedAlpha, becomes 0.
						initSaliency = Math.Min(initSaliency, anticipatedSaliency);
						initSaliency = Math.Max(0.0, initSaliency);
					}
				}
				var newCharacter = new StoryCharacter(character.Name, character.Description, character.ImageID, initSaliency);
				state = state.WithStoryCharacters(state.StoryCharacters.Add(newCharacter));
			}
		}
		return state;
	}

	public GameState UpdateSaliency(GameState state,
		IReadOnlyList<IVisibleStoryElement> characters,
		double increaseMultiplier,
		double decreaseMultiplier)
	{
		List<StoryCharacter> newCharacterList = new List<StoryCharacter>();
		for (int i = 0; i < state.StoryCharacters.Count; i++)
		{
			StoryCharacter? storyCharacter = state.StoryCharacters[i];
			// Mentioned names move toward 1 using increaseMultiplier, and the rest decay toward 0
			// using decreaseMultiplier. For example, with Alpha 0.2 and multiplier 1, saliency 0.5
			// becomes 0.6 if mentioned and 0.4 if not.
			var value = characters.Any(c => c.Name == storyCharacter.Name) ? 1.0 : 0.0;
			var newSaliency = value == 1.0 ?
				CalculateNewSaliency(value, storyCharacter.Saliency, increaseMultiplier) :
				CalculateNewSaliency(value, storyCharacter.Saliency, decreaseMultiplier);
			newCharacterList.Add(storyCharacter.WithSaliency(newSaliency));
		}
		return state.WithStoryCharacters(newCharacterList.ToImmutableList());
	}

	private double CalculateNewSaliency(double value, double oldSaliency, double multiplier)
	{
		var multipliedAlpha = Alpha * multiplier;
		return multipliedAlpha * value + (1 - multipliedAlpha) * oldSaliency;
	}

	private double CalculateOldSaliencyToGetNewSaliencyAfterIncrease(double value, double newSaliency, double increaseMultiplier)
	{
		var multipliedAlpha = Alpha * increaseMultiplier;
		// This inverts CalculateNewSaliency. At multipliedAlpha 1 the new value does not depend on
		// the old one, so newSaliency is returned instead of dividing by zero.
		if (multipliedAlpha == 1.0)
		{
			return newSaliency;
		}
		else
		{
			return (newSaliency - multipliedAlpha * value) / (1 - multipliedAlpha);
		}
	}
}
