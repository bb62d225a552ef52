namespace Telmetra.Thronedream.Model.Enrichment.Status;

/// <summary>Provides information about the server and client status.</summary>
public interface IStatusService
{
    /// <summary>Indicates if the enrichment service is available.</summary>
    bool IsServerAvailable { get; }
    
    /// <summary>Indicates if the client is updated.</summary>
    bool IsClientUpdated { get; }
    
    /// <summary>Returns a list of status messages from server and client.</summary>
    IReadOnlyList<string> Messages { get; }

    /// <summary>Returns news to show on the donate dialog.</summary>
    string News { get; }

    /// <summary>Triggers when a new status alert is available.</summary>
    event Action? StatusAlert;

    void Initialize();
    
    /// <summary>
    /// messageIdx is a position in Messages, so it is zero-based and must be below Count.
    /// </summary>
    void MarkMessageAsRead(int messageIdx);
    void AddMessage(string message);
}
