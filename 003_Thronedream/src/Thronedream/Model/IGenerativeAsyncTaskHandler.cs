namespace Telmetra.Thronedream.Model;

/// <summary>Base interface for an object that can kick off generative tasks (based on asynchronous network calls).</summary>
internal interface IGenerativeAsyncTaskHandler
{
    /// <summary>Kicks off the generative task.</summary>
    /// <remarks>Returns immediately before task is complete; a separate call is required with the updated state to incorporate generated content.</remarks>
    GameState StartTask(GameState state);
    
    /// <summary>Restarts a failed task.</summary>
    GameState RestartTask(GameState state, bool allowCachedResponse);
    
    /// <summary>Executes the handling of the generative task after it is complete.</summary>
    /// <remarks>Any exception thrown from the task is caught by the game state service and the task is restarted.</remarks>
    Task<GameState> ExecuteTaskAsync(GameState state);
}
