using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model;

/// <summary>
/// Each operation returns the GameState to continue with, and callers must replace their reference
/// with it. Difficulty runs from 0 to 100, e.g. 50 sits midway. LoadAsync resumes generative tasks
/// by default. Passing false loads the state without starting those network calls.
/// </summary>
public interface IGameService
{
    /// <summary>Starts a new game.</summary>
    /// <remarks>Assumes that if exists, a pregenerated new game state has been pre-populated.</remarks>
    /// <param name="seed">Seed for the random number generator.</param>
    /// <param name="difficulty">The game difficulty from 0 - 100.</param>
    /// <param name="isEnriched">Whether to enable text-generating calls.</param>
    /// <param name="prompt">A prompt for a new kind of game not using the default setting/character seeding.</param>
    /// <param name="narrativeLevel">Whether to use simple or detailed revelations.</param>
    Task<GameState> StartNewGameAsync(int seed, int difficulty, bool isEnriched, string prompt, NarrativeLevel narrativeLevel);

    /// <summary>Saves a game to a file.</summary>
    /// <remarks>Should not save the enrichment client.</remarks>
    /// <param name="game">The game state to save to a file.</param>
    /// <param name="filePath">The path to save the game to.</param>
    /// <param name="bakeImageData">Whether image filenames should be bound to image data.</param>
    Task Save(GameState game, string filePath, bool bakeImageData);

    /// <summary>Loads a game from a file.</summary>
    /// <param name="filePath">The path to load the game from.</param>
    /// <param name="continueTasks">If true, will also continue any generative tasks.</param>
    Task<GameState> LoadAsync(string filePath, bool continueTasks = true);
    
    /// <summary>Reset a pre-generated game so that it can be played.</summary>
    GameState ResetPregeneratedGame(GameState state, int seed, int difficulty, NarrativeLevel narrativeLevel);

    /// <summary>Executes a game action and triggers any resulting state transitions.</summary>
    /// <returns>The new game state.</returns>
    Task<GameState> ExecuteAsync(GameState state, IGameAction action);
}
