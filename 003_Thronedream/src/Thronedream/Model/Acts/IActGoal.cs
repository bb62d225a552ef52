using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Acts;

/// <summary>Represents an achievable goal for the player in an act.</summary>
public interface IActGoal
{
    /// <summary>Coefficient to future threat value increases.</summary>
    double ThreatValueIncreaseMultiplier { get; }

    /// <summary>Reservation of `threat turns` allocated for completion.</summary>
    int CompletionThreatTurnsDelta { get; }

    /// <summary>Provides the text that identifies or describes the goal.</summary>
    string GetText(IServiceProvider serviceProvider, GameState state);
    
    /// <summary>Provides the clarification text that identifies or describes the goal and any seeded clarification.</summary>
    string GetClarificationText(IServiceProvider serviceProvider, GameState state);

    /// <summary>Provides the game state as it relates to progress on the goal.</summary>
    ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state);

    /// <summary>Returns whether the goal condition has been met.</summary>
    bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state);
}
