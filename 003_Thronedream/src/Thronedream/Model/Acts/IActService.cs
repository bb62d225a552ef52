using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Model.Acts;

/// <summary>
/// IsActGoalAchieved only reports, while ActGoalAchievedCheck also returns a state. Callers must
/// keep that returned state or any constraint modifications it carries are lost.
/// </summary>
internal interface IActService
{
    /// <summary>Returns true if the act is the final act.</summary>
    bool IsFinalAct(Act act);

    /// <summary>Returns if the current goal has been achieved.</summary>
    bool IsActGoalAchieved(GameState state);

    /// <summary>Checks if the goal is achieved, if any constraints are set and, if so, incorporates any state modification.</summary>
    (bool actGoalAchieved, GameState newState) ActGoalAchievedCheck(GameState state);

    /// <summary>Returns the time left in the act.</summary>
    /// <remarks>Only relevant between turns.</remarks>
    ActTimeLeft GetTimeLeftInAct(GameState state);

    /// <summary>Creates a new act from the overview, implicitly setting up the improvised goal.</summary>
    Act CreateAct(GameState state, ActOverview actOverview);

    /// <summary>Updates the current act with the details provided.</summary>
    Task<GameState> IncorporateActDetailsAsync(GameState state, ActDetails actDetails);
}
