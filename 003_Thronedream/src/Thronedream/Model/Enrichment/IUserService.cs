namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>
/// The credit count is reported through OnAvailableCreditsUpdated as an int.
/// </summary>
public interface IUserService
{
    /// <summary>Triggered when the available client credits count has changed.</summary>
    event Action<int>? OnAvailableCreditsUpdated;
    
    /// <summary>Updates the client-side available credits count for the user.</summary>
    Task UpdateAvailableCreditsAsync(bool reset);
}
